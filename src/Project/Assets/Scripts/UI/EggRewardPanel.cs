/*
 * Runs a daily-egg reward popup. A small state machine moves it from Hatch through ToOpen and
 * Opening to Reward. While the egg is locked, a countdown to DataManager's next egg time is shown;
 * once that time passes, the egg shakes until the button opens it. Opening consumes the HasEgg
 * flag, picks and grants a random reward, and plays a one-second split animation. The reward icon
 * or doll is then shown. Update drives the countdown and the animations from the current state,
 * and ChangeState sets which widgets are visible.
 */
using DG.Tweening;
using SyviBex;
using RalriDor;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro
{
    public class EggRewardPanel : PanelBase
    {
        //单个蛋的筹码数
        private static int s_iFirstEggChipNum = 3;
        //单个蛋的琥珀数
        private static int s_iDiamondRewardNum = 9;
        
        /// <summary>
        /// Current state, read by both Update and OnBtnClick; only ChangeState writes it, after it
        /// has applied the matching visibility.
        /// </summary>
        private EggState m_eEggState;

        private Transform m_prize;
        private Image m_prizeImg;
        private Transform m_dollRoot;

        private Image m_hatchEgg;
        private Image m_brokenEggUp;
        private Image m_brokenEggDown;
        /// <summary>
        /// Layout positions of the two shell halves, captured in Init so the Opening animation
        /// offsets from them rather than from wherever the halves last moved.
        /// </summary>
        private Vector2 m_EggUpStartPos = Vector2.zero;
        private Vector2 m_EggDownStartPos = Vector2.zero;
        private Button m_button;
        private Text m_buttonText;
        private Text m_descText;

        /// <summary>
        /// Seconds between new shake targets in the ToOpen wobble.
        /// </summary>
        private readonly static float s_fInterval = 0.1f;
        private float m_fIntervalTimer;
        /// <summary>
        /// Degrees per second applied to the egg until the next target is picked, chosen so the
        /// target is reached in one interval.
        /// </summary>
        private float m_fTargetAngleSpeed;
        /// <summary>
        /// Flips on every new shake target so the egg alternates sides.
        /// </summary>
        private bool m_bShakeFlag = true;

        /// <summary>
        /// Vertical distance each shell half travels per second of the Opening animation; with the
        /// one-second limit, each half moves just under this far.
        /// </summary>
        private static float s_fTotalMove = 20f;
        private float m_fOpenTimer;

        public EggRewardPanel()
        {
            Init(PanelLayer.Foreground, PanelType.EggReward, BannerAttr.DontNeed);
        }

        private DollsShowItem m_dollItem;
        /// <summary>
        /// Rare doll keys still obtainable, rebuilt by RefreshRareList; SetReward reads it, so it
        /// must be filled before a RareDoll reward is applied.
        /// </summary>
        private List<int> m_rareList = new List<int>();

        public override void Init()
        {
            // Child objects are looked up by fixed hierarchy paths, so renaming or moving them in
            // the prefab breaks these lookups.
            base.Init();
            m_prize = transform.Find("Frame/Image/Prize");
            m_prizeImg = m_prize.Find("Image").GetComponent<Image>();
            m_dollRoot = m_prize.Find("DollRoot");

            m_hatchEgg = transform.Find("Frame/Image/Egg0").GetComponent<Image>();
            m_brokenEggUp = transform.Find("Frame/Image/Egg1").GetComponent<Image>();
            m_brokenEggDown = transform.Find("Frame/Image/Egg2").GetComponent<Image>();
            m_EggUpStartPos = m_brokenEggUp.rectTransform.anchoredPosition;
            m_EggDownStartPos = m_brokenEggDown.rectTransform.anchoredPosition;

            m_button = transform.Find("Frame/ComfirmBtn").GetComponent<Button>();
            // Clearing listeners first keeps a repeated Init from registering the click handler
            // twice.
            m_button.onClick.RemoveAllListeners();
            m_button.onClick.AddListener(() =>
            {
                OnBtnClick();
            });
            m_buttonText = transform.Find("Frame/ComfirmBtn/Text").GetComponent<Text>();

            m_descText = transform.Find("Frame/Desc").GetComponent<Text>();
        }

        public override void OnPanelShow()
        {
            base.OnPanelShow();
            // The panel always opens in Hatch; RefreshTime then moves it straight to ToOpen if the
            // egg time has already passed.
            ChangeState(EggState.Hatch);
            RefreshTime();
        }

        public override void OnPanelHide()
        {
            base.OnPanelHide();
        }

        enum EggState
        {
            Hatch,
            ToOpen,
            Opening,
            Reward
        }

        /// <summary>
        /// Hatch and ToOpen show the same widgets and differ only in the button label. Opening
        /// hides the button and description so no click can arrive mid-animation, and it restarts
        /// the open timer. Reward reveals the prize.
        /// </summary>
        private void ChangeState(EggState state)
        {
            switch (state)
            {
                case EggState.Hatch:
                    m_prize.gameObject.SetActive(false);
                    m_hatchEgg.gameObject.SetActive(true);
                    m_brokenEggUp.gameObject.SetActive(false);
                    m_brokenEggDown.gameObject.SetActive(false);
                    m_button.gameObject.SetActive(true);
                    m_descText.gameObject.SetActive(true);

                    m_buttonText.text = "关 闭";
                    break;
                case EggState.ToOpen:
                    m_prize.gameObject.SetActive(false);
                    m_hatchEgg.gameObject.SetActive(true);
                    m_brokenEggUp.gameObject.SetActive(false);
                    m_brokenEggDown.gameObject.SetActive(false);
                    m_button.gameObject.SetActive(true);
                    m_descText.gameObject.SetActive(true);

                    m_buttonText.text = "开 启";
                    break;
                case EggState.Opening:
                    m_prize.gameObject.SetActive(false);
                    m_hatchEgg.gameObject.SetActive(false);
                    m_brokenEggUp.gameObject.SetActive(true);
                    m_brokenEggDown.gameObject.SetActive(true);
                    m_button.gameObject.SetActive(false);
                    m_descText.gameObject.SetActive(false);

                    m_fOpenTimer = 0;
                    break;
                case EggState.Reward:
                    m_prize.gameObject.SetActive(true);
                    m_hatchEgg.gameObject.SetActive(false);
                    m_brokenEggUp.gameObject.SetActive(false);
                    m_brokenEggDown.gameObject.SetActive(false);
                    m_button.gameObject.SetActive(true);
                    m_descText.gameObject.SetActive(true);

                    m_buttonText.text = "确 定";
                    break;
            }
            m_eEggState = state;
        }

        /// <summary>
        /// Compares the verified current time with the stored next egg time. Before that time, the
        /// description shows the remaining time; otherwise the panel switches to ToOpen. Update
        /// calls this every frame while in Hatch, which gives a live countdown and the automatic
        /// switch.
        /// </summary>
        private void RefreshTime()
        {
            DateTime time = VerifyManager.Instance.GetNowTime();
            DateTime nextTime = DataManager.Instance.m_nextEggTime;
            int time_result = DateTime.Compare(time, nextTime);

            //未到开启时间
            if (time_result < 0)
            {
                TimeSpan timeSpan = nextTime - time;
                // Hours come from TotalHours rather than Hours, so spans over a day are not
                // wrapped. For example, 26 h 5 min 3 s shows "26:05:03", and 100 hours shows three
                // digits, since PadLeft only pads.
                m_descText.text = "彩蛋在" + ((int)timeSpan.TotalHours).ToString().PadLeft(2, '0') + ":" +
                                    timeSpan.Minutes.ToString().PadLeft(2, '0') + ":" +
                                    timeSpan.Seconds.ToString().PadLeft(2, '0') + "后可开启";
            }
            //到开启时间
            else
            {
                ChangeState(EggState.ToOpen);
                m_descText.text = "可开启" ;
            }
        }

        //按钮点击
        private void OnBtnClick()
        {
            // Hatch and Reward close the panel; ToOpen opens the egg; Opening ignores the click
            // because the button is hidden then.
            switch (m_eEggState)
            {
                case EggState.Hatch:
                    AudioManager.Instance.PlaySound(SoundType.Sound_Close);
                    UIControlManager.Instance.RollBack(this);
                    break;
                case EggState.ToOpen:
                    AudioManager.Instance.PlaySound(SoundType.Sound_ButtonClick);
                    OpenEgg();
                    break;
                case EggState.Opening:
                    break;
                case EggState.Reward:
                    AudioManager.Instance.PlaySound(SoundType.Sound_Close);
                    UIControlManager.Instance.RollBack(this);
                    break;
            }
        }

        //开蛋
        public void OpenEgg()
        {
            // Checks the time again because the state may be stale; an early call only logs and
            // refreshes the countdown.
            DateTime time = VerifyManager.Instance.GetNowTime();
            DateTime nextTime = DataManager.Instance.m_nextEggTime;
            int time_result = DateTime.Compare(time, nextTime);

            if (time_result < 0)
            {
                HDebug.LogError("未到开蛋时间开蛋");
                RefreshTime();
            }
            else
            {
                // HasEgg must equal 1 for an egg to be available. Otherwise the panel rolls back
                // and the main panel refreshes its egg display.
                if (DataManager.Instance.Get(ValueType.HasEgg) != 1) //蛋被开过
                {
                    HDebug.LogError("ERROR 没蛋");
                    UIControlManager.Instance.RollBack(this);
                    UIControlManager.Instance.GetPanel<MainPanel>(PanelType.Main).RefreshEgg();
                }
                else
                {
                    // The egg flag is cleared before the reward is computed and granted, so a
                    // second OpenEgg call falls into the no-egg branch.
                    DataManager.Instance.SetValue(ValueType.HasEgg, new Value(0));
                    // The chip count feeds both the reward choice and the FirstEgg amount, so it
                    // is computed once and passed to both.
                    int chipNum = GetChipNum();
                    RewardType reward = GetRandomReward(chipNum);
                    SetReward(reward, chipNum);
                    ReportManager.Instance.Report(ReportType.DailyEggOpen);
                    ChangeState(EggState.Opening);
                }
                // Runs after either outcome of the egg check so the main panel reflects the new
                // egg state.
                UIControlManager.Instance.GetPanel<MainPanel>(PanelType.Main).RefreshEgg();
            }
        }

        private enum RewardType
        {
            FirstEgg,
            Diamond,
            Coin,
            Chip,
            RareDoll
        }

        //设置奖励
        private void SetReward(RewardType reward, int chipNum)
        {
            switch (reward)
            {
                case RewardType.FirstEgg:
                    // Grants the smaller of the chip shortfall and the cap: a shortfall of 5 gives
                    // 3 chips and a shortfall of 2 gives 2. FirstEgg is only chosen when chipNum
                    // is positive, so at least one chip is granted.
                    int addChipNum = chipNum > s_iFirstEggChipNum ? s_iFirstEggChipNum : chipNum;
                    for (int i = 0; i < addChipNum; i++)
                    {
                        EnhanceManager.Instance.GetChip();
                    }
                    ReportManager.Instance.Report(ReportType.ResGain, ResType.Chip, new Amount<int>(addChipNum), GainFlag.DailyEgg);
                    m_prizeImg.sprite = CommonMethod.GetRewardIcon(AllRewardType.Piece);
                    m_descText.text = "X" + addChipNum;

                    break;
                case RewardType.Diamond:
                    DataManager.Instance.AddValue(ValueType.Diamond, s_iDiamondRewardNum);
                    ReportManager.Instance.Report(ReportType.ResGain, ResType.Diamond, new Amount<int>(s_iDiamondRewardNum), GainFlag.DailyEgg);
                    m_prizeImg.sprite = CommonMethod.GetRewardIcon(AllRewardType.Diamond);
                    m_descText.text = "X" + s_iDiamondRewardNum;
                    
                    break;
                case RewardType.Coin:
                    // The coin reward is five times the value returned by GetBuyMoney; the same
                    // value is reported through m_innerValue and displayed through ToIntString.
                    var gold = MonoSingleton<GameFrameWork>.Instance.GetBuyMoney() * 5;
                    DataManager.Instance.AddBigValue(BigValueType.Money, gold);
                    ReportManager.Instance.Report(ReportType.ResGain, ResType.Gold, new Amount<double>(gold.m_innerValue), GainFlag.DailyEgg);
                    m_prizeImg.sprite = CommonMethod.GetRewardIcon(AllRewardType.Gold);
                    m_descText.text = "X" + gold.ToIntString();

                    break;
                case RewardType.Chip:
                    EnhanceManager.Instance.GetChip();
                    m_prizeImg.sprite = CommonMethod.GetRewardIcon(AllRewardType.Piece);
                    m_descText.text = "X1";
                    ReportManager.Instance.Report(ReportType.ResGain, ResType.Chip, new Amount<int>(1), GainFlag.DailyEgg);

                    break;
                case RewardType.RareDoll:
                    // Destroys any doll shown by an earlier reward before a new one is placed
                    // under the doll root.
                    if (m_dollItem != null)
                    {
                        m_dollItem.Remove();
                    }

                    // Picks uniformly from the list built by RefreshRareList during
                    // GetRandomReward; RareDoll is only offered when that list is non-empty.
                    int dollKey = m_rareList[UnityEngine.Random.Range(0, m_rareList.Count)];
                    MonoSingleton<DollManager>.Instance.AddNewDolls(dollKey);
                    ReportManager.Instance.Report(ReportType.ResGain, ResType.RareDoll, new Amount<int>(1), GainFlag.DailyEgg);

                    DollItem item = Singleton<JsonConfigManager>.Instance.getPrefabByDollKey(dollKey);

                    // Centres the instantiated doll under the doll root with unit scale, so its
                    // display does not depend on the prefab's own anchors.
                    GameObject DollObj = GameObject.Instantiate(GetDollsPrefab(item.prefab));
                    DollObj.transform.SetParent(m_dollRoot);
                    DollObj.transform.localScale = Vector3.one;
                    RectTransform rectTransform = DollObj.transform.GetComponent<RectTransform>();
                    rectTransform.anchorMax = new Vector2(.5f, .5f);
                    rectTransform.anchorMin = new Vector2(.5f, .5f);
                    rectTransform.anchoredPosition = Vector2.zero;

                    m_dollItem = new DollsShowItem(DollObj.transform);
                    m_descText.text = "获得新的稀有娃娃";

                    break;
            }

            // Doll rewards show the instantiated doll; all other rewards show the icon sprite at
            // its native size.
            if (reward != RewardType.RareDoll)
            {
                m_dollRoot.gameObject.SetActive(false);
                m_prizeImg.gameObject.SetActive(true);
                m_prizeImg.SetNativeSize();
            }
            else
            {
                m_dollRoot.gameObject.SetActive(true);
                m_prizeImg.gameObject.SetActive(false);
            }

        }

        //获得开出的奖励种类
        private RewardType GetRandomReward(int chipNum)
        {
            //是不是第一个蛋
            if (DataManager.Instance.Get(ValueType.FirstEgg) == 0 && chipNum > 0)
            {
                DataManager.Instance.SetValue(ValueType.FirstEgg, new Value(1));
                return RewardType.FirstEgg;
            }

            // Builds a pool from which each entry has equal odds. Diamond and Coin are always
            // present; Chip is added only when chips are lacking, and RareDoll only when an
            // unowned rare doll exists. With all four, each has a 1 in 4 chance.
            List<int> list = new List<int>();
            list.Add((int)RewardType.Diamond);
            list.Add((int)RewardType.Coin);
            if (chipNum > 0)
            {
                list.Add((int)RewardType.Chip);
            }
            RefreshRareList();
            if (m_rareList.Count > 0)
            {
                list.Add((int)RewardType.RareDoll);
            }

            // The integer Random.Range excludes its upper bound, so every index is valid, and the
            // stored int is cast back to RewardType.
            int index = list[UnityEngine.Random.Range(0, list.Count)];
            return (RewardType)index;
        }

        //获取筹码数
        private int GetChipNum()
        {
            // The shortfall minus the pieces already held; the result can be zero or negative, and
            // callers only test it against zero.
            int lackChipNum = EnhanceManager.Instance.GetLackOfChipNum();
            int pieceNum = MonoSingleton<DollManager>.Instance.GetPieceNum();
            return lackChipNum - pieceNum;
        }

        //获取稀有娃娃Key
        //get Rare Dolls' Key List
        private void RefreshRareList()
        {
            // Rebuilt from scratch on each call, so dolls that became owned since the last call
            // drop out.
            m_rareList.Clear();
            List<int> singleRareList = MonoSingleton<DollManager>.Instance.GetCurRareList();
            int machineCount = JsonConfigManager.Instance.GetTotalMachineNum();//机器数量
            for (int nIndex = 0; nIndex < machineCount; nIndex++)
            {
                int id = JsonConfigManager.Instance.m_machineIDList[nIndex];
                int level = DataManager.Instance.Get<int, int>(ValueType.MachineLV, id);
                // Level 0 marks a machine that is not available, so its dolls are not offered.
                if (level == 0)
                {
                    continue;
                }
                // The machine's configuration depends on its current level, so each level can
                // offer a different doll list.
                int machinekey = JsonConfigManager.Instance.GetMachineKeyFromIDLevel(id, level);
                MachineItem machineitem = JsonConfigManager.Instance.MachineDic[machinekey];
                int dollsIDlistlen = machineitem.DollList.Length;

                //等级内娃娃
                //Dolls of this level
                for (int i = 0; i < dollsIDlistlen; i++)
                {
                    int singledollID = machineitem.DollList[i];
                    List<DollItem> dolllist = JsonConfigManager.Instance.DollsDic[singledollID];
                    for (int j = 0; j < dolllist.Count; j++)
                    {
                        //判断是否是稀有
                        //is rare?
                        if (dolllist[j].rateID == 0)
                        {
                            continue;
                        }
                        //是否存在稀有列表中
                        //already in rare list?
                        if (m_rareList.Contains(dolllist[j].Key))
                        {
                            continue;
                        }

                        //把有的去除
                        //remove the own rare dolls
                        if (singleRareList.Contains(dolllist[j].Key))
                        {
                            continue;
                        }

                        // Also excludes keys found in DataManager's doll key list, in addition to
                        // the current rare list.
                        if (DataManager.Instance.dollkeylist.Contains(dolllist[j].Key)) { continue;}

                        m_rareList.Add(dolllist[j].Key);
                    }
                }
            }

        }

        /// <summary>
        /// Per-frame driver that reads Time.deltaTime: Hatch refreshes the countdown, ToOpen shakes
        /// the egg, Opening splits the shell, and Reward does nothing.
        /// </summary>
        private void Update()
        {
            switch (m_eEggState)
            {
                case EggState.Hatch:
                    RefreshTime();
                    break;
                case EggState.ToOpen:
                    float deltaTime = Time.deltaTime;

                    m_fIntervalTimer -= deltaTime;

                    // m_fIntervalTimer starts at 0, so the first ToOpen frame picks a target
                    // immediately. A target frame only sets the speed, and the egg rotates on the
                    // following frames.
                    if (m_fIntervalTimer <= 0)
                    {
                        // The integer overload of Random.Range gives whole degrees from 0 to 59,
                        // and the sign alternates with the shake flag.
                        float angle = UnityEngine.Random.Range(0, 60);//获取随机的角度
                        angle = m_bShakeFlag ? angle : -angle;
                        m_bShakeFlag = !m_bShakeFlag;

                        // DeltaAngle maps the 0–360 Euler z into -180..180, so negative tilts are
                        // handled without a jump.
                        float nowAngle = Mathf.DeltaAngle(0f, m_hatchEgg.transform.localEulerAngles.z);
                        // For example, a target of 40 with the egg at -10 gives (40 - (-10)) / 0.1
                        // = 500 degrees per second, which brings the egg to about 40 over the next
                        // interval.
                        m_fTargetAngleSpeed = (angle - nowAngle) / s_fInterval;
                        m_fIntervalTimer = s_fInterval;
                    }
                    else
                    {
                        float nowAngle = Mathf.DeltaAngle(0f, m_hatchEgg.transform.localEulerAngles.z);
                        m_hatchEgg.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, nowAngle + m_fTargetAngleSpeed * deltaTime));
                    }
                    break;
                case EggState.Opening:
                    m_fOpenTimer += Time.deltaTime;

                    // The offset grows linearly, at 0.5 s it is 10 units up and 10 down, until one
                    // second has passed and the Reward state takes over.
                    if (m_fOpenTimer < 1f)
                    {
                        Vector2 move = new Vector2(0, s_fTotalMove * m_fOpenTimer);
                        m_brokenEggUp.rectTransform.anchoredPosition = m_EggUpStartPos + move;
                        m_brokenEggDown.rectTransform.anchoredPosition = m_EggDownStartPos - move;
                    }
                    else
                    {
                        ChangeState(EggState.Reward);
                        AudioManager.Instance.PlaySound(SoundType.Sound_UseDiamond);
                    }
                    break;
                case EggState.Reward:
                    break;
            }

        }

        /// <summary>
        /// Wraps an instantiated collection-doll object for display, showing its unlocked look and
        /// hiding the locked and selected overlays; the panel destroys it through Remove when the
        /// next doll replaces it.
        /// </summary>
        class DollsShowItem
        {
            private GameObject m_obj;
            private Transform m_unlocked;
            private Transform m_locked;
            private Transform m_selectedImg;

            public DollsShowItem(Transform trans)
            {
                m_obj = trans.gameObject;
                m_unlocked = trans.Find("unlocked");
                m_unlocked.gameObject.SetActive(true);
                m_locked = trans.Find("locked");
                m_locked.gameObject.SetActive(false);
                m_selectedImg = trans.Find("selected");
                m_selectedImg.gameObject.SetActive(false);
            }

            /// <summary>
            /// Drops the child references and destroys the whole doll object.
            /// </summary>
            public void Remove()
            {
                m_unlocked = null;
                m_locked = null;
                m_selectedImg = null;
                UnityEngine.Object.Destroy(m_obj);
            }
        }

        /// <summary>
        /// Loads the doll prefab from Resources by name; if it is missing, the assert reports it
        /// and the null result is still returned to the caller.
        /// </summary>
        private GameObject GetDollsPrefab(string prefab)
        {
            string path = "Prefabs/CollectionDolls/" + prefab;
            GameObject obj = Resources.Load<GameObject>(path);
            HDebug.Assert(obj != null, "No Doll's Prefab, prefab Is" + prefab);
            return obj;
        }
    }
}
