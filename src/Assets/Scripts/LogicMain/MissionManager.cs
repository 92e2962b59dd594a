/*
 * Keeps the player's daily missions in m_allMissions. RefreshMission draws s_iMissionCnt distinct
 * mission types through the nested MissionFactory, and SaveAllMission and GetAllMission turn the
 * list into a '&'-joined string and back. Game code reports progress through OnMissionChanged,
 * which advances the first open mission matching the type and parameter and passes
 * "OnMissionUpdated" to Invoke. When that step finishes the last open mission, it also passes
 * "OnAllMissionCompleted". Rewards are claimed per mission through OnMissionReward, and the daily
 * bonus through GetDailyReward, whose availability HasRewardToGet reads from the TimeDataManager
 * daily Mission counter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using DaldeTro;

namespace RalriDor {
    public class MissionManager : SSR.EnhanceSingleton<MissionManager,IMissionInterface> {
        //每天抽取多少个任务
        public static readonly int s_iMissionCnt = 3;
        //现有的所有任务
        public List<IMission> m_allMissions = new List<IMission>();

        //比如购买勾爪任务，应该每购买5个才加一次，而不是每个都加
        public int GetInterval(MissionType type) {
            // Types not listed fall to the default of 1. For example, with 5 for BuyCraw,
            // MissionFactory hands 5 to MissionUtil.SetInterval together with the new BuyCraw.
            switch(type) {
                case MissionType.BuyCraw:
                case MissionType.CombineCraw:
                case MissionType.CatchDoll:
                    return 5;
                case MissionType.CritcalCraw:
                case MissionType.CatchRareDoll:
                case MissionType.CatchBuff:
                case MissionType.CatchChip:
                case MissionType.Lottery:
                    return 1;
                default:
                    return 1;
            }
        }
        
        /// <summary>
        /// Joins each mission's Save() output with '&amp;' and adds no separator after the last
        /// one, so three missions give "a&amp;b&amp;c" and an empty list gives an empty string.
        /// </summary>
        public string SaveAllMission() {
            string str = string.Empty;
            for (int i = 0; i < m_allMissions.Count; ++i) {
                str += m_allMissions[i].Save();
                if (i != m_allMissions.Count - 1) {
                    str += '&';
                }
            }
            return str;
        }

        /// <summary>
        /// Reverses SaveAllMission: each '&amp;' piece is split on '|' into a type name and a body,
        /// and the body is handed to that type's Load. An empty input still yields one empty piece.
        /// </summary>
        public void GetAllMission(string str) {
            string[] strs = str.Split('&');
            for (int i = 0; i < strs.Length; ++i) {
                string[] keyStr = strs[i].Split('|');
                // The text before '|' must be a MissionType name that Enum.Parse accepts, or Parse
                // throws and the rest of the string is not read.
                MissionType mType = (MissionType)System.Enum.Parse(typeof(MissionType), keyStr[0]);
                IMission mission = null;
                switch (mType) {
                    case MissionType.BuyCraw:
                        // The parameterless constructors used here set only the mission type.
                        // Amounts, reward and, for DollMission, the doll id all come from Load
                        // afterwards.
                        mission = new BuyCraw();break;
                    case MissionType.CatchBuff:
                        mission = new BuffMission(); break;
                    case MissionType.CatchChip:
                        mission = new ChipMission(); break;
                    case MissionType.CatchDoll:
                        mission = new DollMission(); break;
                    case MissionType.CatchRareDoll:
                        mission = new RareDollMission(); break;
                    case MissionType.CombineCraw:
                        mission = new CombineCraw(); break;
                    case MissionType.CritcalCraw:
                        mission = new CriticalCraw(); break;
                    case MissionType.Lottery:
                        mission = new LotteryMission(); break;
                }
                mission.Load(keyStr[1]);
                if (mission == null) {
                    Debug.LogError("读取任务数据出错了");
                    continue;
                }
                // Appends to the existing list without clearing it, so loading into a non-empty
                // list keeps the earlier entries as well.
                m_allMissions.Add(mission);
            }
        }

        /// <summary>
        /// Draws a fresh set only when the list is empty, for example when nothing was loaded.
        /// </summary>
        public void CheckNull() {
            if (m_allMissions.Count <= 0) {
                RefreshMission();
            }
        }

        public void RefreshMission() {
            // Clearing first means any earlier missions and their progress are dropped.
            m_allMissions.Clear();
            System.Collections.Generic.List<int> choosedList = new List<int>();
            System.Collections.Generic.List<int> totalList = new List<int>();
            // Candidates are the integers 0 through 7, each cast to MissionType when passed to the
            // factory.
            for (int i = 0; i < 8; ++i) {
                totalList.Add(i);
            }
            //防止任务重复
            while (choosedList.Count < s_iMissionCnt) {
                // Unity's integer Random.Range excludes the upper bound, so the index always falls
                // inside totalList.
                int index = Random.Range(0, totalList.Count);
                if (choosedList.Contains(totalList[index])) {
                    continue;
                } else {
                    // The factory returns null for a type whose precondition is not met, such as
                    // no caught dolls yet. In that case nothing is recorded, the value stays in
                    // totalList, and the loop draws again.
                    var temp = MissionFactory.CreateMission((MissionType)totalList[index]);
                    if (temp != null) {
                        m_allMissions.Add(temp);
                        choosedList.Add(totalList[index]);
                        Singleton<ReportManager>.Instance.Report(ReportType.MissionBegin, temp.GetType(), new Amount<int>(temp.GetMaxAmount()));
                        // Removing the chosen value shrinks the pool, so a later draw cannot pick
                        // the same type. For example, after one pick the next index comes from the
                        // remaining 7 entries.
                        totalList.RemoveAt(index);
                    }
                }
            }
        }

        //获取某一个任务的奖励
        public void OnMissionReward(int index) {
            // Index is a position in m_allMissions; a value outside 0..Count-1 throws before any
            // check.
            var mission = m_allMissions[index];
            // A reward is granted only once: the mission must be completed and not yet rewarded.
            if (mission.Completed() && !mission.Rewarded()) {
                mission.GetReward();
                //通知某一个任务更新
                Invoke("OnMissionUpdated",index,mission);
            } else {
                Debug.LogError("获取任务奖励失败");
            }
        }

        //通知任务管理器，某个任务有进度变化了
        public void OnMissionChanged(MissionType type, int para = 0,int amount = 1) {
            // Set only when this call itself completes a mission, so missions that were already
            // complete earlier do not retrigger the all-complete notice.
            bool isNewComplete = false;
            for (int i = 0; i < m_allMissions.Count; ++i) {
                // Completed or rewarded missions, and any that Equals rejects for this type and
                // para, are skipped. For DollMission, para must equal its doll id.
                var mission = m_allMissions[i];
                //如果已完成，跳过
                if (mission.Completed() || mission.Rewarded() || !mission.Equals(type, para)) {                   
                    continue;
                }
                //修改任务进度
                mission.ChangeAmount(amount);              
                Invoke("OnMissionUpdated", i, mission);
                //如果某一个任务完成了，就给出提示
                if (mission.Completed()) {
                    Singleton<ReportManager>.Instance.Report(ReportType.MissionFinished, mission.GetType(), new Amount<int>(mission.GetMaxAmount()));
                    isNewComplete = true;
                }
                // Only the first matching open mission takes the progress, even if another mission
                // would also match.
                break;
            }
            //有一个任务新完成，并且全部完成，就给出整体的提示
            if (isNewComplete && this.AllComplete()) {
                Invoke("OnAllMissionCompleted");
            }
        }

        //有没有任务可以领取的
        public bool HasRewardToGet() {
            // Stays true for an empty list, because the loop never clears it.
            bool allcomplete = true;
            for (int i = 0; i < m_allMissions.Count; ++i) {
                if (m_allMissions[i].Completed()) {
                    if(!m_allMissions[i].Rewarded())
                        return true;
                }
                else {
                    allcomplete = false;
                }
            }
            // Once every mission is done and each has been rewarded, the daily bonus counts as
            // claimable only while the TimeDataManager Mission value is exactly 1. GetDailyReward
            // lowers that value by 1.
            if(allcomplete && Singleton<TimeDataManager>.Instance.GetDailyData(ValueType.Mission) == 1)
                return true;
            return false;
        }

        //是否全部都已经完成
        public bool AllComplete() {
            // Returns true for an empty list, because no mission fails the check.
            for (int i = 0; i < m_allMissions.Count; ++i) {
                if (!m_allMissions[i].Completed())
                    return false;
            }
            return true;
        }

        //领取每日大奖
        public void GetDailyReward() {

            // Grants a chip piece only while the number of chips EnhanceManager lacks exceeds the
            // pieces already held. For example, lacking 3 with 1 piece gives 2, so a piece is
            // granted; lacking 1 with 1 piece gives 0, so 10 diamonds are granted instead.
            if (Singleton<EnhanceManager>.Instance.GetLackOfChipNum() - MonoSingleton<DollManager>.Instance.GetPieceNum() > 0) {
                Singleton<EnhanceManager>.Instance.GetChip();
                Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Chip, new Amount<int>(1), GainFlag.Mission);
                //这里加个提示
                var panel = Singleton<UIControlManager>.Instance.JumpToPanel<ShowRewardPanel>(PanelType.ShowReward);
                panel.SetInfo(AllRewardType.Piece, 1);
            }
            else {
                Singleton<DataManager>.Instance.AddValue(ValueType.Diamond, 10);
                Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Diamond, new Amount<int>(10), GainFlag.Mission);
                //这里加个提示
                var panel = Singleton<UIControlManager>.Instance.JumpToPanel<ShowRewardPanel>(PanelType.ShowReward);
                panel.SetInfo(AllRewardType.Diamond, 10);
            }
            Singleton<ReportManager>.Instance.Report(ReportType.GetBigChest);
            // Decrementing the daily Mission value is what makes HasRewardToGet stop offering the
            // bonus once it drops below 1.
            Singleton<TimeDataManager>.Instance.ReduceDailyData(ValueType.Mission, 1);

            Singleton<TipsManager>.Instance.TaskChange();
        }

        class MissionFactory {

            /// <summary>
            /// Builds a new mission with its IntMissionRander arguments, a diamond reward and the
            /// interval from GetInterval. It returns null for types whose game state rules them
            /// out, and RefreshMission then skips that draw.
            /// </summary>
            public static IMission CreateMission(MissionType type) {
                switch(type) {
                    case MissionType.BuyCraw:
                        return MissionUtil.SetInterval(new BuyCraw
                            (new IntMissionRander(1, 5, 10), new MissionReward(RewardType.Diamond, 1)),
                        Singleton<MissionManager>.Instance.GetInterval(type));
                    case MissionType.CritcalCraw:
                        // Higher-grade claw missions appear only once ItemsManager reports a
                        // maximum level of at least 6.
                        int max = Singleton<ItemsManager>.Instance.GetMaxLevel();
                        if (max >= 6) {
                            return MissionUtil.SetInterval(new CriticalCraw
                                (new IntMissionRander(1, 2, 1), new MissionReward(RewardType.Diamond, 5)),
                            Singleton<MissionManager>.Instance.GetInterval(type));
                        } else {
                            return null;
                        }
                    case MissionType.CombineCraw:
                        return MissionUtil.SetInterval(new CombineCraw
                            (new IntMissionRander(1, 5, 5), new MissionReward(RewardType.Diamond, 1)),
                        Singleton<MissionManager>.Instance.GetInterval(type));
                    case MissionType.CatchDoll:
                        //从已经抓到的id中随机选一个
                        var keylist = Singleton<DataManager>.Instance.dollkeylist;
                        // A doll mission needs at least one doll key in DataManager; its target is
                        // a randomly chosen key's dollNum, which later serves as the para that
                        // OnMissionChanged must match.
                        if (keylist.Count > 0) {
                            int index = Random.Range(0, keylist.Count);
                            DollItem item = Singleton<JsonConfigManager>.Instance.getPrefabByDollKey(keylist[index]);
                            int key = item.dollNum;
                            return MissionUtil.SetInterval(new DollMission(key, new IntMissionRander(2, 6, 20), new MissionReward(RewardType.Diamond, 1)),
                            Singleton<MissionManager>.Instance.GetInterval(type));
                        } else {
                            return null;
                        }
                    case MissionType.CatchRareDoll:
                        int num = Singleton<JsonConfigManager>.Instance.CheckRareDollNum();
                        if (num > 0) {
                            // Mathf.Min caps the second IntMissionRander argument at 3 and at the
                            // number of rare dolls. For example, with 2 rare dolls it becomes 2,
                            // and with 0 the type is skipped.
                            return MissionUtil.SetInterval(new RareDollMission(new IntMissionRander(1, Mathf.Min(3, num), 1), new MissionReward(RewardType.Diamond, 2)),
                            Singleton<MissionManager>.Instance.GetInterval(type));
                        } else {
                            return null;
                        }
                    case MissionType.CatchBuff:
                        return MissionUtil.SetInterval(new BuffMission(new IntMissionRander(2, 5, 2), new MissionReward(RewardType.Diamond, 1)),
                        Singleton<MissionManager>.Instance.GetInterval(type));
                    case MissionType.CatchChip:
                        // Like the rare doll case, chip missions need EnhanceManager to report at
                        // least one lacking chip, and that count, capped at 3, is the second
                        // IntMissionRander argument.
                        int n = Singleton<EnhanceManager>.Instance.GetLackOfChipNum();
                        if (n > 0) {
                            return MissionUtil.SetInterval(new ChipMission(new IntMissionRander(1, Mathf.Min(3, n), 1), new MissionReward(RewardType.Diamond, 2)),
                            Singleton<MissionManager>.Instance.GetInterval(type));
                        } else {
                            return null;
                        }
                    case MissionType.Lottery:
                        return MissionUtil.SetInterval(new LotteryMission(new IntMissionRander(1, 5, 1), new MissionReward(RewardType.Diamond, 2)),
                        Singleton<MissionManager>.Instance.GetInterval(type));
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Shared base for the three claw missions, giving them one icon loaded from Resources.
        /// </summary>
        class CrawMission : MissionBase {
            public CrawMission(IMissionRander<int> r, MissionReward rd) : base(r, rd) { }
            public CrawMission(MissionType type) : base(type) { }
            public override Sprite GetSprite() {
                return Resources.Load<Sprite>("Sprites/底部爪子");
            }
        }

        class BuyCraw : CrawMission {
            /// <summary>
            /// The two-argument constructor sets the type after the base constructor runs; the
            /// parameterless one passes the type to the base and is the one GetAllMission uses
            /// before Load.
            /// </summary>
            public BuyCraw(IMissionRander<int> r, MissionReward rd) : base(r, rd) { m_eMissionType = MissionType.BuyCraw; }
            public BuyCraw() : base(MissionType.BuyCraw) { }
            public override string GetDesc() {
                // Renders "current/max" inside a rich-text color tag, so the label shows progress
                // such as 2/5.
                return string.Concat("抽取<color=#D9B03FFF>",m_iCurAmount.ToString(), "/",m_iMaxAmount.ToString(),"</color>个勾爪");
            }
        }

        class CriticalCraw : CrawMission {
            public CriticalCraw(IMissionRander<int> r, MissionReward rd) : base(r, rd) { m_eMissionType = MissionType.CritcalCraw; }
            public CriticalCraw() : base(MissionType.CritcalCraw) { }
            public override string GetDesc() {
                return string.Concat("抽到<color=#D9B03FFF>", m_iCurAmount.ToString(), "/", m_iMaxAmount.ToString(), "</color>个高级勾爪");
            }
        }

        class CombineCraw : CrawMission {
            public CombineCraw(IMissionRander<int> r, MissionReward rd) : base(r, rd) { m_eMissionType = MissionType.CombineCraw; }
            public CombineCraw() : base(MissionType.CombineCraw) { }
            public override string GetDesc() {
                return string.Concat("合成勾爪<color=#D9B03FFF>", m_iCurAmount.ToString(), "/", m_iMaxAmount.ToString(), "</color>次");
            }
        }

        class DollMission : MissionBase {
            /// <summary>
            /// Narrows matching to one doll: both the mission type and para must equal the stored
            /// doll id.
            /// </summary>
            protected override bool CheckEqual(MissionType type, int para) {
                return (m_eMissionType == type) && (m_iDollID == para);
            }
            private int m_iDollID;
            public DollMission(int id, IMissionRander<int> r, MissionReward rd) : base(r, rd) { m_iDollID = id; m_eMissionType = MissionType.CatchDoll; }
            public DollMission() : base(MissionType.CatchDoll) { }
            public override string GetDesc() {
                // The DollsNameDic indexer throws if the stored doll id has no entry.
                var dollItem = Singleton<JsonConfigManager>.Instance.DollsNameDic[m_iDollID];
                string dollname = dollItem.dollName;
                return string.Concat("抓到<color=#D9B03FFF>", m_iCurAmount.ToString(), "/", m_iMaxAmount.ToString(), "</color>个", dollname);
            }
            /// <summary>
            /// Same layout as the body that Load reads: type name, '|', then state, current, max,
            /// reward type, base number, rate and doll id, joined by '_'.
            /// </summary>
            public override string Save() {             
                return string.Concat(m_eMissionType.ToString(),"|", m_eMissionState.ToString(),"_", m_iCurAmount,"_", m_iMaxAmount,"_", m_reward.type.ToString(),"_", m_reward.baseNum,"_", m_reward.multyRate, "_", m_iDollID);
            }
            /// <summary>
            /// Receives only the text after '|', so strs[0] is the state, and the fields must come
            /// in the order Save writes them.
            /// </summary>
            public override void Load(string str) {
                string[] strs = str.Split('_');
                m_eMissionState = (MissionState)System.Enum.Parse(typeof(MissionState), strs[0]);
                m_iCurAmount = int.Parse(strs[1]);
                m_iMaxAmount = int.Parse(strs[2]);
                m_reward = new MissionReward((RewardType)System.Enum.Parse(typeof(RewardType), strs[3]), int.Parse(strs[4]),int.Parse(strs[5]));
                // The seventh field is the doll id, so icon and description lookups point at the
                // saved doll.
                m_iDollID = int.Parse(strs[6]);
            }
            public override Sprite GetSprite() {
                var dollItem = Singleton<JsonConfigManager>.Instance.GetItemFromID(m_iDollID, 0);
                return Resources.Load<Sprite>("Sprites/Dolls/" + dollItem.icon);
            }
        }

        class RareDollMission : MissionBase {
            public RareDollMission(IMissionRander<int> r, MissionReward rd) : base(r, rd) { m_eMissionType = MissionType.CatchRareDoll; }
            public RareDollMission() : base(MissionType.CatchRareDoll) { }
            public override string GetDesc() {
                return string.Concat("抓到<color=#D9B03FFF>", m_iCurAmount.ToString(), "/", m_iMaxAmount.ToString(), "</color>个稀有娃娃");
            }
            public override Sprite GetSprite() {
                return Resources.Load<SpriteAtlas>("UIAtlas/Icons").GetSprite("missionRare");
            }          
        }

        class BuffMission : MissionBase {
            public BuffMission(IMissionRander<int> r, MissionReward rd) : base(r, rd) { m_eMissionType = MissionType.CatchBuff; }
            public BuffMission() : base(MissionType.CatchBuff) { }
            public override string GetDesc() {
                return string.Concat("抓到<color=#D9B03FFF>", m_iCurAmount.ToString(), "/", m_iMaxAmount.ToString(), "</color>个天使娃娃");
            }
            public override Sprite GetSprite() {
                return Resources.Load<SpriteAtlas>("UIAtlas/Icons").GetSprite("missionBuff");
            }         
        }

        class ChipMission : MissionBase {
            public ChipMission(IMissionRander<int> r, MissionReward rd) : base(r, rd) { m_eMissionType = MissionType.CatchChip; }
            public ChipMission() : base(MissionType.CatchChip) { }
            public override string GetDesc() {
                return string.Concat("抓到<color=#D9B03FFF>", m_iCurAmount.ToString(), "/", m_iMaxAmount.ToString(), "</color>个勾爪拼图");
            }
            public override Sprite GetSprite() {
                return Resources.Load<SpriteAtlas>("UIAtlas/Icons").GetSprite("missionPiece");
            }
        }

        class LotteryMission : MissionBase {
            public LotteryMission(IMissionRander<int> r, MissionReward rd) : base(r, rd) { m_eMissionType = MissionType.Lottery; }
            public LotteryMission() : base(MissionType.Lottery) { }
            public override string GetDesc() {
                return string.Concat("旋转转盘<color=#D9B03FFF>", m_iCurAmount.ToString(), "/", m_iMaxAmount.ToString(), "</color>次");
            }
            public override Sprite GetSprite() {
                return Resources.Load<SpriteAtlas>("UIAtlas/Icons").GetSprite("missionLottery");
            }
        }

    }
}
