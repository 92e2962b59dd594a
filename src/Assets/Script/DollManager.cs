/*
 * Runs one claw-machine round as a scene singleton. It spawns dolls in three big waves, each an
 * initial batch followed by timed small waves, and it also moves the bottom board, places and aims
 * the claw hands, and pays out when a doll is caught. StartGame or StartGuideGame first fixes the
 * round's counts, the gold per doll, and which spawn-order slots hold special dolls in Specdolls.
 * CreateDolls later reads that map through the shared m_iCurNum counter. UpdateAllItems drives the
 * board, the spawn timer and the doll updates each frame, while DollSettled pays out and calls
 * DestroyDoll, which advances waves once m_dolls is empty.
 */
using DG.Tweening;
using SyviBex;
using RalriDor;
using DaldeTro;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DollManager : MonoSingleton<DollManager> {
    /// <summary>
    /// Parent for every spawned doll. Init finds it by the scene object name "Dolls", and
    /// GetDollParent returns it.
    /// </summary>
    private Transform m_parent;
    /// <summary>
    /// Live dolls on the board. UpdateAllItems updates them and DestroyDoll and EndGame remove
    /// them. An empty list is what makes DestroyDoll start the next small or big wave.
    /// </summary>
    List<Doll> m_dolls = new List<Doll>();
    /// <summary>
    /// Claw hands in creation order. The order matters because ImageOnDrag offsets each hand by its
    /// index distance from the aimed one, and AutoSetPosX spaces the hands by index.
    /// </summary>
    List<Hand> m_Hands = new List<Hand>();
    private Camera m_camera;
    /// <summary>
    /// Realtime stamp of the last handled drag, so ImageOnDrag acts at most once every 0.2 seconds
    /// whatever the time scale.
    /// </summary>
    private float m_fLastUpdateTime;
    /// <summary>
    /// Seconds between timed small waves. It comes from the level's partNrate in milliseconds
    /// divided by 1000, so 2500 becomes 2.5.
    /// </summary>
    private float m_fdollrate;
    /// <summary>
    /// Set from partNwaves of the current big wave. CreateWaveDoll stops spawning once
    /// m_curSmallwave is larger than this value.
    /// </summary>
    private int m_iwaves; //大轮数
    /// <summary>
    /// Number of dolls in each timed small wave, taken from partNdollnum of the current big wave.
    /// </summary>
    private int m_iwavedollnum;

    /// <summary>
    /// Seconds collected toward the next timed small wave. It is reset to 0 when a big wave starts
    /// or when DestroyDoll spawns a small wave early.
    /// </summary>
    private float m_lastCreateTime;
    /// <summary>
    /// Level base hp. CreateDollsFromTotalHP clamps each doll's hp between a third of it and nine
    /// times it.
    /// </summary>
    BigValue m_basehp = 0;
    /// <summary>
    /// Total hp shared out over each timed small wave of the current big wave.
    /// </summary>
    BigValue m_iwavetotalhp = 0;
    private int m_curBigwave = 1;//当前大轮数
    private int m_curSmallwave = 1;//当前小轮数
    /// <summary>
    /// Gold for one Normal or Rare doll before buffs. StartGame fixes it from the round's total
    /// gold.
    /// </summary>
    BigValue m_curdollGold = 0;
    /// <summary>
    /// Set from the pieces planned at round start and lowered by one for each piece caught. EndGame
    /// sets it to zero.
    /// </summary>
    int m_iCurPieceNum = 0;//当前夹子数量
    /// <summary>
    /// True while the 800 ms warning before big wave 2 or 3 is pending. The timer callback clears
    /// it after spawning the batch.
    /// </summary>
    bool m_bSpeedDown = false;
    /// <summary>
    /// Reset to 0 in EndGame. Inside this class it is only read and written through AdsClawLevel.
    /// </summary>
    int m_iadsClawLevel = 0;
    /// <summary>
    /// Extra rares added to the rolled rare count when a round starts, with the total capped at the
    /// level's rarenum. Reset to 0 in EndGame.
    /// </summary>
    int m_iadsRareNum = 0;
    /// <summary>
    /// Spawn-order counter for the whole round. Each spawned doll looks up Specdolls with it before
    /// it is incremented, so it must start at 0 when the special slots are chosen.
    /// </summary>
    private int m_iCurNum;
    /// <summary>
    /// Level passed to the last wave setup. DestroyDoll reuses it to build the next big wave.
    /// </summary>
    uint m_Curlevel = 1u;
    /// <summary>
    /// Maps a spawn-order index to the special type of the doll spawned at that position. Indexes
    /// missing from the map spawn as Normal.
    /// </summary>
    Dictionary<int, DollType> Specdolls = new Dictionary<int, DollType>();
    public int GetPieceNum() {
        return m_iCurPieceNum;
    }
    /// <summary>
    /// Copy of the rare keys chosen for this round, kept whole while m_RareList is used up by
    /// spawning. EndGame clears it.
    /// </summary>
    List<int> m_iCurRareList = new List<int>();
    public List<int> GetCurRareList() {
        return m_iCurRareList;
    }
    public bool IsSpeedDown { get { return m_bSpeedDown; } }
    public int AdsClawLevel { get { return m_iadsClawLevel; } set { m_iadsClawLevel = value; } }
    public int AdsRareNum { get { return m_iadsRareNum; } set { m_iadsRareNum = value; } }
    /// <summary>
    /// Must run before a round starts. It caches the scene objects that spawning, aiming and board
    /// movement use, and records the board's start position, which MoveDown and Finish treat as the
    /// floor. It then loads one prefab per configured doll Key into m_objdic, which CreateDolls
    /// reads by skin key and by rare key.
    /// </summary>
    protected override void Init() {
        base.Init();

        m_parent = GameObject.Find("Dolls").transform;
        m_camera = GameObject.Find("Camera").GetComponent<Camera>();
        m_buttomBoard = GameObject.Find("Down").transform;
        m_initBoardPos = m_buttomBoard.position;
        Singleton<RalriDor.ConfigManager>.CreateInstance();
        // Collected doll keys. DollSettled and CheckRareNum test against this list to find new
        // dolls and rare candidates not yet collected.
        m_GetKeys = DataManager.Instance.dollkeylist;

        int dollcount = 0;
        Dictionary<int, List<DollItem>>.Enumerator e = JsonConfigManager.Instance.DollsDic.GetEnumerator();

        while (e.MoveNext()) {
            dollcount = e.Current.Value.Count;
            for (int i = 0; i < dollcount; i++) {
                // Dictionary.Add throws if the same Key appears twice across the configured lists,
                // so every doll Key must be unique.
                m_objdic.Add(e.Current.Value[i].Key, Resources.Load<GameObject>(e.Current.Value[i].prefab));
            }
        }
    }
    /// <summary>
    /// Adds a key to the collected list only once, so the list holds no duplicates.
    /// </summary>
    public void AddNewDolls(int key) {
        if (!m_GetKeys.Contains(key)) {
            m_GetKeys.Add(key);
        }
    }
    Dictionary<int, GameObject> m_objdic = new Dictionary<int, GameObject>();
    List<int> m_GetKeys = new List<int>();
    List<int> m_WaveNums = new List<int>();
    public levelItem GetLevelItem(uint level) {
        return ConfigFinder<levelItem>.Find(level);
    }
    /// <summary>
    /// Linear search over the hands by ID. It returns the first match, or null when no hand has
    /// that ID.
    /// </summary>
    public Hand GetHandFromID(int id) {
        for (int i = 0; i < m_Hands.Count; i++) {
            if (m_Hands[i].GetID() == id) {
                return m_Hands[i];
            }
        }
        return null;
    }
    public List<Hand> GetAllHands() {
        return m_Hands;
    }
    /// <summary>
    /// 生成一波里的一轮
    /// </summary>
    /// <returns></returns>
    private bool CreateWaveDoll(int wave) {
        if (m_curSmallwave > m_iwaves) {
            return false;
        }
        m_curSmallwave++;
        CreateDolls(CreateDollsFromTotalHP(m_iwavetotalhp, m_iwavedollnum, m_basehp));
        return false;
    }

    /// <summary>
    /// Aims the hands at a dragged screen position. The world x is clamped to the hands' range, and
    /// the hand nearest to it is aimed there. Each other hand aims at that x plus its index
    /// distance times CommonValues.m_fHandOffset. With three hands, hand 1 nearest and x = 0.5,
    /// hands 0 and 2 aim one offset below and above 0.5. At least one hand must exist, since the
    /// nearest hand is used without a null check.
    /// </summary>
    public void ImageOnDrag(Vector3 pos) {
        // Drag input is ignored only when the state is IDLE and nothing is playing. Either
        // condition alone lets the drag through.
        if (GameFrameWork.Instance.GetGameState() == GameState.IDLE && !GameFrameWork.Instance.IsPlaying()) {
            return;
        }
        if (Time.realtimeSinceStartup - m_fLastUpdateTime > 0.2f) {
            m_fLastUpdateTime = Time.realtimeSinceStartup;
            Vector3 p = m_camera.ScreenToWorldPoint(pos);
            float cameraPos = p.x;
            cameraPos = Mathf.Clamp(cameraPos, Hand.m_fMinWidth, Hand.m_fMaxWidth);
            Hand selectHand = null;
            float minDis = float.MaxValue;
            for (int i = 0; i < m_Hands.Count; i++) {
                float tempDis = Mathf.Abs(m_Hands[i].transform.position.x - cameraPos);
                if (tempDis < minDis) {
                    minDis = tempDis;
                    selectHand = m_Hands[i];
                }
            }
            selectHand.SetAimPos(cameraPos);
            int aimIndex = m_Hands.IndexOf(selectHand);
            for (int i = 0; i < m_Hands.Count; i++) {
                if (i != aimIndex) {
                    m_Hands[i].SetAimPos(cameraPos + (i - aimIndex) * CommonValues.m_fHandOffset);
                }
            }
        }
    }
    /// <summary>
    /// Gives every hand an aim position of 0 when the drag ends.
    /// </summary>
    public void ImageOnDragEnd() {
        for (int i = 0; i < m_Hands.Count; i++) {
            m_Hands[i].SetAimPos(0);
        }
    }
    /// <summary>
    /// Per-frame driver. Hands update and the board moves in every state, but spawning, doll
    /// updates and the danger check are skipped while the game is IDLE.
    /// </summary>
    public void UpdateAllItems() {
        for (int i = 0; i < m_Hands.Count; i++) {
            m_Hands[i].HandUpdate(Time.deltaTime);
        }
        float fDelta = Time.deltaTime;
        // Board state machine. Rasing lifts the board at m_fMoveSpeed. MoveDown lowers it together
        // with the catchable dolls until it reaches its start, then raises it again after 1000 ms.
        // Finish lowers it at double speed and stops it at the start.
        switch (m_eBoardState) {
            case BoardState.Rasing:
                // The board holds still while the DollSpeedDown buff is active or before the basic
                // guide is finished.
                if (!BuffManager.Instance.HasBuff(BuffType.DollSpeedDown) && PlayerGuide.Instance.CheckGuideFinish(GuideType.BasicGuide)) {
                    m_buttomBoard.transform.position += new Vector3(0, fDelta * m_fMoveSpeed, 0.0f);
                }
                break;
            case BoardState.MoveDown:
                m_buttomBoard.transform.position -= new Vector3(0, Time.deltaTime * m_fMoveSpeed, 0.0f);
                // Snapping to the start position removes any overshoot from this frame's step
                // before the raise is scheduled.
                if (m_buttomBoard.transform.position.y <= m_initBoardPos.y) {
                    m_buttomBoard.transform.position = m_initBoardPos;
                    StartBoardRaise(1000);
                } else {
                    // Only catchable dolls ride down with the board; the others keep their
                    // position.
                    for (int i = 0; i < m_dolls.Count; i++) {
                        if (m_dolls[i].CheckCanCatch()) {

                            m_dolls[i].transform.position -= new Vector3(0, Time.deltaTime * m_fMoveSpeed, 0.0f);
                        }
                    }
                }
                break;
            case BoardState.Finish:
                m_buttomBoard.transform.position -= new Vector3(0, Time.deltaTime * m_fMoveSpeed * 2, 0.0f);
                if (m_buttomBoard.transform.position.y < m_initBoardPos.y) {
                    m_buttomBoard.transform.position = m_initBoardPos;
                    StopBoard();
                }
                break;
        }
        if (GameFrameWork.Instance.GetGameState() == GameState.IDLE) {
            return;
        }
        m_lastCreateTime += fDelta;
        // Subtracting the interval instead of zeroing it keeps leftover time. With a 2.0 s rate
        // and 2.05 s collected, one small wave spawns and 0.05 s carries over. At most one small
        // wave spawns per frame.
        if (m_lastCreateTime > m_fdollrate) {
            CreateWaveDoll(m_curBigwave);
            m_lastCreateTime -= m_fdollrate;
        }
        int dollCount = m_dolls.Count;
        // Backward iteration keeps the loop valid if an update removes a doll from m_dolls, as
        // DestroyDoll does.
        for (int i = dollCount - 1; i >= 0; i--) {
            m_dolls[i].DollUpdate(Time.deltaTime);
        }
        CheckDying();
    }


    public Transform GetDollParent() {
        return m_parent;
    }
    /// <summary>
    /// Removes a caught doll and decides what comes next once the board is empty. If small waves
    /// remain, the next one spawns at once and the timer restarts, so the following one is a full
    /// interval away. If they are used up, big waves 1 and 2 send the board back down and build the
    /// next big wave. After big wave 3 the game ends as a win.
    /// </summary>
    public void DestroyDoll(Doll doll) {
        GameFrameWork.Instance.OnDollCatched();
        m_dolls.Remove(doll);
        doll.Destroyed();
        UnityEngine.Object.Destroy(doll.gameObject);
        if (CheckDollEmpty()) {
            if (m_curSmallwave > m_iwaves) {
                if (m_curBigwave < 3) {
                    m_curBigwave++;
                    ResetBoard(true);
                    CreateDollsByLevel(m_Curlevel, m_curBigwave);

                } else {
                    //胜利
                    GameFrameWork.Instance.EndGame(true);
                }

            } else {
                CreateWaveDoll(m_curBigwave);
                m_lastCreateTime = 0;
            }
        }
    }
    /// <summary>
    /// Counts down from 30 through GetDollIndex, and is reset to 30 at the start of each big wave.
    /// </summary>
    int m_PosIndex = 30;
    /// <summary>
    /// Restarts the state animation of every live doll. It is also used as the callback of the
    /// HandAttackDown buff.
    /// </summary>
    public void OnVibrationChange() {
        for (int i = 0; i < m_dolls.Count; i++) {
            m_dolls[i].ResetStateAnim();
        }
    }
    /// <summary>
    /// Rewards a caught doll by its type, shows a panel for first-time keys, then destroys the
    /// doll. Normal and Rare pay m_curdollGold, doubled under the Gold buff and multiplied by
    /// GetMaxGoldRate() / 100; for example, 50 with the buff becomes 100 before the rate. Pieces,
    /// the egg and the buff items pay no gold and do their own bookkeeping instead.
    /// </summary>
    public void DollSettled(Doll doll) {
        Singleton<VisualEffectFactory>.Instance.PlayVisualEffect(VisualEffectType.CatchDolls, doll.transform.position, 1.5f, false);
        MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_Coin);
        int key = doll.GetKey();
        bool isnew = false;

        // A key not yet collected is recorded in both lists. isnew then opens the rare doll panel
        // after all rewards are applied.
        if (!m_GetKeys.Contains(key)) {
            m_GetKeys.Add(key);
            m_NewDollList.Add(key);
            isnew = true;

        }
        var type = doll.GetDollType();
        // Rare enters this branch too, so a rare doll gets the normal gold before the rare-only
        // bookkeeping further down.
        if (type == DollType.Normal || type == DollType.Rare) {
            BigValue gold = m_curdollGold;
            if (BuffManager.Instance.HasBuff(BuffType.Gold)) {
                gold *= 2;
            }
            gold *= Singleton<MachineDataManager>.Instance.GetMaxGoldRate() / 100;
            m_totalGold += gold;
            DataManager.Instance.AddBigValue(BigValueType.Money, gold);
            GameFrameWork.Instance.CreateFlyText(gold.ToIntString(false), doll.transform.position, MoneyType.Coin);
            MissionManager.Instance.OnMissionChanged(MissionType.CatchDoll, doll.GetDollID(), 1);

        } else if (type == DollType.Piece) {
            Singleton<EnhanceManager>.Instance.GetChip();
            PlayerGuide.Instance.Step<UpgradeClawGuideStep>(GuideType.UpgradeClawGuide, UpgradeClawGuideStep.CatchChip);
            m_iPieces++;
            m_iCurPieceNum--;
            MissionManager.Instance.OnMissionChanged(MissionType.CatchChip, 0, 1);
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_CatchBuff);
            DataManager.Instance.ReduceValue(ValueType.LastPieceNum, 1);
            Singleton<ReportManager>.Instance.Report<ResType, Amount<int>, GainFlag>(ReportType.ResGain, ResType.Chip, 1, GainFlag.Game);
        } else if (type == DollType.Egg) {
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_CatchBuff);
            DataManager.Instance.ReduceValue(ValueType.LastEggNum, 1);
            PlayerGuide.Instance.Step<EggGuideStep>(GuideType.EggGuide, EggGuideStep.CatchEgg);
            // The next egg time is midnight of the current day plus 32 hours, using
            // VerifyManager's clock. An egg caught at any hour of one day therefore gives 08:00 of
            // the next day.
            DateTime now = VerifyManager.Instance.GetNowTime();
            DateTime nowtime = now - now.TimeOfDay;
            DataManager.Instance.m_nextEggTime = nowtime.AddHours(32);
            DataManager.Instance.SetValue(ValueType.HasEgg, 1);
            Singleton<ReportManager>.Instance.Report<ResType, Amount<int>, GainFlag>(ReportType.ResGain, ResType.DailyEgg, 1, GainFlag.Game);

            var main = UIControlManager.Instance.GetPanel<MainPanel>(PanelType.Main, true);
            if (main != null) {
                main.RefreshEgg();
            }
        } else if (type == DollType.GoldItem) {
            GameFrameWork.Instance.AddUIFlyBuff(BuffType.Gold, WorldPointToUIPos(doll.transform.position));
            MissionManager.Instance.OnMissionChanged(MissionType.CatchBuff, 0, 1);
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_CatchBuff);
        } else if (type == DollType.BombItem) {
            GameFrameWork.Instance.AddUIFlyBuff(BuffType.Bomb, WorldPointToUIPos(doll.transform.position));
            MissionManager.Instance.OnMissionChanged(MissionType.CatchBuff, 0, 1);
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_CatchBuff);
        } else if (type == DollType.FrozenHandItem) {
            GameFrameWork.Instance.AddUIFlyBuff(BuffType.FrozenHand, WorldPointToUIPos(doll.transform.position));
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_CatchDebuff);
        } else if (type == DollType.DollSpeedDownItem) {
            GameFrameWork.Instance.AddUIFlyBuff(BuffType.DollSpeedDown, WorldPointToUIPos(doll.transform.position));
            MissionManager.Instance.OnMissionChanged(MissionType.CatchBuff, 0, 1);
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_CatchBuff);
        } else if (type == DollType.HandPowerUpItem) {
            GameFrameWork.Instance.AddUIFlyBuff(BuffType.HandPowerUp, WorldPointToUIPos(doll.transform.position));
            MissionManager.Instance.OnMissionChanged(MissionType.CatchBuff, 0, 1);
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_CatchBuff);
        } else if (type == DollType.HandAttackDownItem) {
            // The callback given to AddUIFlyBuff restarts the state animations of all dolls.
            GameFrameWork.Instance.AddUIFlyBuff(BuffType.HandAttackDown, WorldPointToUIPos(doll.transform.position), () => {
                OnVibrationChange();
            });
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_CatchDebuff);
        } else if (type == DollType.ShrinkItem) {
            // The callback given to AddUIFlyBuff makes every catchable doll recheck its buffs,
            // then plays the single and the global shrink effects.
            GameFrameWork.Instance.AddUIFlyBuff(BuffType.Shrink, WorldPointToUIPos(doll.transform.position), () => {
                for (int i = 0; i < m_dolls.Count; i++) {
                    if (m_dolls[i].CheckCanCatch()) {
                        m_dolls[i].CheckBuff();
                        m_dolls[i].PlayVisualEffect(VisualEffectType.SingleShrink, 1.5f);
                    }
                }
                Singleton<VisualEffectFactory>.Instance.PlayVisualEffect(VisualEffectType.Shrink, Vector3.zero, 1.5f, false);
            });
            MissionManager.Instance.OnMissionChanged(MissionType.CatchBuff, 0, 1);
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_CatchBuff);
        } else if (type == DollType.EnlargeItem) {
            // Works like the shrink callback, but with the enlarge effects.
            GameFrameWork.Instance.AddUIFlyBuff(BuffType.Enlarge, WorldPointToUIPos(doll.transform.position), () => {
                for (int i = 0; i < m_dolls.Count; i++) {
                    if (m_dolls[i].CheckCanCatch()) {
                        m_dolls[i].CheckBuff();
                        m_dolls[i].PlayVisualEffect(VisualEffectType.SingleEnlarge, 1.5f);
                    }
                }
                Singleton<VisualEffectFactory>.Instance.PlayVisualEffect(VisualEffectType.Enlarge, Vector3.zero, 1.5f, false);
            });
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_CatchDebuff);
        }
        // Checked after the gold branch, so a Rare doll gets both the gold and this extra
        // handling.
        if (doll.GetDollType() == DollType.Rare) {
            PlayerGuide.Instance.Step<RareDollGuideStep>(GuideType.RareDollGuide, RareDollGuideStep.CatchRareDoll);
            DataManager.Instance.ReduceValue(ValueType.LastRareDollNum, 1);
            Singleton<ReportManager>.Instance.Report<ResType, Amount<int>, GainFlag>(ReportType.ResGain, ResType.RareDoll, 1, GainFlag.Game);
            MissionManager.Instance.OnMissionChanged(MissionType.CatchRareDoll, 0, 1);
            TipsManager.Instance.MachineChange();
        }
        if (isnew) {
            RareDollShowPanel panel = UIControlManager.Instance.JumpToPanel<RareDollShowPanel>(PanelType.RareDollShow);
            panel.SetInfo(doll.GetKey());
        }
        // Must stay last. DestroyDoll destroys the GameObject and may start the next wave or end
        // the game, and every step above reads the doll first.
        DestroyDoll(doll);
    }

    /// <summary>
    /// 商城的金币爆炸的效果
    /// </summary>
    public void GetGoldBuffExGold(Vector3 v) {
        BigValue gold = m_curdollGold;
        gold *= Singleton<MachineDataManager>.Instance.GetMaxGoldRate() / 100 * 0.5f;
        m_totalGold += gold;
        DataManager.Instance.AddBigValue(BigValueType.Money, gold);
        GameFrameWork.Instance.CreateFlyText(gold.ToIntString(false), v, MoneyType.Coin);
        MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_Coin);
        Singleton<VisualEffectFactory>.Instance.PlayVisualEffect(VisualEffectType.CatchDolls, v, 1.5f, false);
    }
    public void FastFinishGame() {
    }
    /// <summary>
    /// Spawns one doll per hp value, one per scheduled frame task, so a batch appears over several
    /// frames. The tasks share the captured index, so hp values and columns are used in the order
    /// the tasks run, not by i. Each doll's type comes from Specdolls at the round-wide m_iCurNum.
    /// </summary>
    void CreateDolls(List<BigValue> dolls) {
        float offset = 0.54f;
        int count = dolls.Count;
        int index = 0;
        for (int i = 0; i < count; i++) {
            // i * 2 + 1 spaces the tasks two frames apart, starting one frame after the call:
            // frames 1, 3, 5 and so on.
            InnerTimerHelper.AddFrameTask(GameTimerManager.Instance, i * 2 + 1, (int seq) => {
                int key = RandomDolls();
                int skinkey = DataManager.Instance.GetDollsSkinKey(key);
                DollType type = DollType.Normal;
                GameObject obj = null;
                Doll doll = null;
                if (Specdolls.ContainsKey(m_iCurNum)) {
                    type = Specdolls[m_iCurNum];
                }
                if (type == DollType.Normal) {
                    obj = GameObject.Instantiate(m_objdic[skinkey]);
                    doll = obj.AddComponent<Doll>();
                } else if (type == DollType.Piece) {
                    obj = GameObject.Instantiate(Resources.Load<GameObject>("Doll_0_1"));
                    doll = obj.AddComponent<ItemDoll>();
                    Singleton<ReportManager>.Instance.Report<ResType, Amount<int>>(ReportType.ResGenerate, ResType.Chip, 1);
                } else if (type == DollType.Egg) {
                    obj = GameObject.Instantiate(Resources.Load<GameObject>("Doll_0_0"));
                    doll = obj.AddComponent<Doll>();
                    Singleton<ReportManager>.Instance.Report<ResType, Amount<int>>(ReportType.ResGenerate, ResType.DailyEgg, 1);
                } else if (type == DollType.GoldItem) {
                    obj = GameObject.Instantiate(Resources.Load<GameObject>("Doll_0_3"));
                    doll = obj.AddComponent<ItemDoll>();
                } else if (type == DollType.BombItem) {
                    obj = GameObject.Instantiate(Resources.Load<GameObject>("Doll_0_2"));
                    doll = obj.AddComponent<ItemDoll>();
                } else if (type == DollType.FrozenHandItem) {
                    obj = GameObject.Instantiate(Resources.Load<GameObject>("Doll_0_4"));
                    doll = obj.AddComponent<ItemDoll>();
                } else if (type == DollType.DollSpeedDownItem) {
                    obj = GameObject.Instantiate(Resources.Load<GameObject>("Doll_0_5"));
                    doll = obj.AddComponent<ItemDoll>();
                } else if (type == DollType.ShrinkItem) {
                    obj = GameObject.Instantiate(Resources.Load<GameObject>("Doll_0_6"));
                    doll = obj.AddComponent<ItemDoll>();
                } else if (type == DollType.HandPowerUpItem) {
                    obj = GameObject.Instantiate(Resources.Load<GameObject>("Doll_0_7"));
                    doll = obj.AddComponent<ItemDoll>();
                } else if (type == DollType.EnlargeItem) {
                    obj = GameObject.Instantiate(Resources.Load<GameObject>("Doll_0_8"));
                    doll = obj.AddComponent<ItemDoll>();
                } else if (type == DollType.HandAttackDownItem) {
                    obj = GameObject.Instantiate(Resources.Load<GameObject>("Doll_0_9"));
                    doll = obj.AddComponent<ItemDoll>();
                } else if (type == DollType.Rare) {
                    // Rare slots take the next key from the front of m_RareList. StartGame makes
                    // the number of rare slots equal the length of that list.
                    key = m_RareList[0];
                    m_RareList.RemoveAt(0);


                    obj = GameObject.Instantiate(m_objdic[key]);
                    doll = obj.AddComponent<RareDoll>();
                    Singleton<ReportManager>.Instance.Report<ResType, Amount<int>>(ReportType.ResGenerate, ResType.RareDoll, 1);
                }



                // Dolls appear 0.2 above the board in five columns 0.54 apart. For index % 5 from
                // 0 to 4, x is -1.32, -0.78, -0.24, 0.30 and 0.84.
                float y = m_buttomBoard.transform.position.y + 0.2f;
                obj.transform.SetParent(m_parent);
                obj.transform.position = new Vector3(-1.32f + index % 5 * offset, y, 0f);
                float angle = UnityEngine.Random.Range(-180f, 180f);
                obj.transform.localRotation = Quaternion.Euler(0, 0, angle);
                // The egg is initialised with 1 instead of its hp value.
                if (type == DollType.Egg) {
                    doll.DollInit(1, key, type, GetDollIndex());
                } else {
                    doll.DollInit(dolls[index], key, type, GetDollIndex());
                }
                m_dolls.Add(doll);
                index++;
                m_iCurNum++;
            }, this);
        }
    }
    /// <summary>
    /// Decrements before returning. After a reset to 30 it yields 29, 28 and so on down to 1, then
    /// wraps to 30 and starts over.
    /// </summary>
    int GetDollIndex() {
        m_PosIndex--;
        if (m_PosIndex <= 0) {
            m_PosIndex = 30;
        }
        return m_PosIndex;
    }
    /// <summary>
    /// 根据关卡随机反正玩家的小球，(暂时没血条的额外血量)
    /// </summary>
    /// <param name="level"></param>
    public void CreateDollsByLevel(uint level, int wave) {
        m_Curlevel = level;
        levelItem item = GetLevelItem(level);
        List<BigValue> dolls = new List<BigValue>();
        m_PosIndex = 30;

        m_basehp = new BigValue(item.levelbasehp);
        int dollnum = m_WaveNums[wave - 1];
        if (wave == 1) {

            dolls = CreateDollsFromTotalHP(new BigValue(item.part1hp), dollnum, m_basehp);
            m_fdollrate = item.part1rate / 1000.0f;

            m_iwaves = item.part1waves;
            m_iwavetotalhp = new BigValue(item.part1totalhp);
            m_iwavedollnum = item.part1dollnum;
        } else if (wave == 2) {
            dolls = CreateDollsFromTotalHP(new BigValue(item.part2hp), dollnum, m_basehp);
            m_fdollrate = item.part2rate / 1000.0f;
            m_iwaves = item.part2waves;
            m_iwavetotalhp = new BigValue(item.part2totalhp);
            m_iwavedollnum = item.part2dollnum;
        } else if (wave == 3) {
            dolls = CreateDollsFromTotalHP(new BigValue(item.part3hp), dollnum, m_basehp);
            m_fdollrate = item.part3rate / 1000.0f;
            m_iwaves = item.part3waves;
            m_iwavetotalhp = new BigValue(item.part3totalhp);
            m_iwavedollnum = item.part3dollnum;
        }

        // Restarts the small-wave timer and counter, so timed waves count from the new big wave.
        m_lastCreateTime = 0;
        m_curSmallwave = 1;
        HDebug.Log("DollCount:" + dolls.Count, false);
        if (wave == 1) {
            CreateDolls(dolls);
        } else if (wave == 2) {
            m_bSpeedDown = true;
            UIControlManager.Instance.JumpToPanel(PanelType.Warning, 2);
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_WaveWarning);
            InnerTimerHelper.AddTimer(GameTimerManager.Instance, 800, (x) => {
                CreateDolls(dolls);
                m_bSpeedDown = false;
            }, this);
        } else if (wave == 3) {
            m_bSpeedDown = true;
            UIControlManager.Instance.JumpToPanel(PanelType.Warning, 3);
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_WaveWarning);
            InnerTimerHelper.AddTimer(GameTimerManager.Instance, 800, (x) => {
                CreateDolls(dolls);
                m_bSpeedDown = false;
            }, this);
        }

    }
    /// <summary>
    /// 根据上述计算公式，给定条件生成
    /// </summary>
    /// <param name="totalhp">总血量</param>
    /// <param name="num">数量</param>
    /// <param name="basehp">血量等级1的血量</param>
    /// <returns></returns>
    List<BigValue> CreateDollsFromTotalHP(BigValue totalhp, int num, BigValue basehp) {
        List<BigValue> dolls = new List<BigValue>();
        BigValue left = totalhp;
        BigValue bottomlimit = basehp / 3;
        BigValue upperlimit = basehp * 9;
        for (int i = 0; i < num; i++) {
            BigValue templeft = left / (num - i);
            float ratein = UnityEngine.Random.Range(-1f, 1f);
            BigValue temphp = templeft * (1f + Mathf.Pow(ratein, 2) * Mathf.Sign(ratein));
            if (temphp < bottomlimit) {
                temphp = bottomlimit;
            } else if (temphp > upperlimit) {
                temphp = upperlimit;
            }
            dolls.Add(temphp);
            left -= temphp;
        }
        return dolls;
    }
    /// <summary>
    /// First-time keys caught this round, cleared when a round starts.
    /// </summary>
    List<int> m_NewDollList = new List<int>();
    public List<int> GetNewDolls() {
        return m_NewDollList;
    }
    /// <summary>
    /// Pieces caught this round, zeroed when a round starts.
    /// </summary>
    int m_iPieces = 0;
    public int GetNewPieces() {
        return m_iPieces;
    }

    /// <summary>
    /// Gold paid out this round by DollSettled and GetGoldBuffExGold.
    /// </summary>
    BigValue m_totalGold = BigValue.s_zero;
    public BigValue GetTotalGold() {
        return m_totalGold;
    }
    /// <summary>
    /// The board rises 5 units over 25 seconds, which is 0.2 units per second.
    /// </summary>
    private static readonly float s_fMoveDis = 5.0f;
    private static readonly float s_fMoveTime = 25.0f;
    /// <summary>
    /// Seconds the MoveDown reset takes to bring the board back. Finish moves at twice that speed,
    /// so it takes about half as long.
    /// </summary>
    private static readonly float s_fResetTime = 0.5f;
    Vector3 m_initBoardPos = Vector3.zero;
    /// <summary>
    /// Shared by raising and resetting. ResetBoard overwrites it, and StartBoardRaise sets it back
    /// to the raise speed.
    /// </summary>
    private float m_fMoveSpeed = 1.0f;
    private Transform m_buttomBoard;
    private enum BoardState { Static, Rasing, MoveDown, Finish };
    private BoardState m_eBoardState;
    /// <summary>
    /// Handle of the pending delayed raise. It is removed before a new one is scheduled and in
    /// EndGame, so an older timer cannot switch the state later.
    /// </summary>
    private int m_iBoardTimer;
    /// <summary>
    /// Cancels any pending raise and restores the raise speed. With a positive delay in
    /// milliseconds, the board stays Static until the timer switches it to Rasing; otherwise it
    /// starts rising at once.
    /// </summary>
    private void StartBoardRaise(int delay) {
        InnerTimerHelper.RemoveTimer(GameTimerManager.Instance, ref m_iBoardTimer);
        m_fMoveSpeed = s_fMoveDis / s_fMoveTime;
        if (delay > 0) {
            m_eBoardState = BoardState.Static;
            m_iBoardTimer = InnerTimerHelper.AddTimer(GameTimerManager.Instance, delay, (x) => {
                m_eBoardState = BoardState.Rasing;
            }, this);
        } else {
            m_fMoveSpeed = s_fMoveDis / s_fMoveTime;
            m_eBoardState = BoardState.Rasing;
        }
    }
    public void StopBoard() {
        m_eBoardState = BoardState.Static;
    }
    /// <summary>
    /// Sets the speed so the board covers its current height above the start in s_fResetTime; a
    /// board 1.0 above the start gives 2.0 units per second. autoBack chooses MoveDown, which
    /// raises again after reaching the start, or Finish, which stops there.
    /// </summary>
    public void ResetBoard(bool autoBack) {
        m_fMoveSpeed = (m_buttomBoard.transform.position.y - m_initBoardPos.y) / s_fResetTime;
        if (autoBack) {
            m_eBoardState = BoardState.MoveDown;
        } else {
            m_eBoardState = BoardState.Finish;
        }
    }
    /// <summary>
    /// Total dolls in the round: each big wave's first batch plus its small waves times their size.
    /// </summary>
    int m_iWaveTotalNum = 0;
    /// <summary>
    /// 召唤守护者和游戏即将开始时调用。广播在里面检测了
    /// </summary>
    public void StartGame(BigValue totalgold) {
        m_WaveNums.Clear();
        m_NewDollList.Clear();
        m_iPieces = 0;
        m_totalGold = BigValue.s_zero;
        Specdolls.Clear();
        int level = (int)DataManager.Instance.Get(ValueType.Level);
        m_activeDolls = Singleton<MachineDataManager>.Instance.GetMachineItem().DollList;
        m_curBigwave = 1;
        m_curSmallwave = 1;
        m_iCurNum = 0;
        m_bSpeedDown = false;

        levelItem item = GetLevelItem((uint)level);

        // Each first batch size varies by up to a third either way and is truncated; a config of
        // 30 with -0.33 gives 20.1, so 20.
        int part1num = (int)((1f + UnityEngine.Random.Range(-0.33f, 0.33f)) * item.part1num);
        int part2num = (int)((1f + UnityEngine.Random.Range(-0.33f, 0.33f)) * item.part2num);
        int part3num = (int)((1f + UnityEngine.Random.Range(-0.33f, 0.33f)) * item.part3num);
        m_WaveNums.Add(part1num);
        m_WaveNums.Add(part2num);
        m_WaveNums.Add(part3num);

        m_iWaveTotalNum = item.part1waves * item.part1dollnum + item.part2waves * item.part2dollnum + item.part3waves * item.part3dollnum + part1num + part2num + part3num;
        int rarenum = 0;
        // Each of item.rarenum trials succeeds with a chance of rarechance out of 10000. Ad rares
        // are added on top, but the total stays at most item.rarenum.
        for (int i = 0; i < item.rarenum; i++) {
            if (UnityEngine.Random.Range(0, 10000) < item.rarechance) {
                rarenum++;
            }
        }
        if (AdsRareNum > 0) {
            rarenum = Mathf.Min(item.rarenum, rarenum + AdsRareNum);
        }

        // Starts empty each round, so with no rare rolled no rare dolls spawn. m_iCurRareList then
        // keeps its old contents until EndGame clears it.
        m_RareList = new List<int>();
        if (rarenum > 0) {
            m_RareList = CheckRareNum(rarenum);
            m_iCurRareList = new List<int>(m_RareList);
        }
        // CheckRareNum can return fewer keys than asked for, so the count is set to the keys
        // actually available. That keeps the rare slots equal to the length of m_RareList.
        rarenum = m_RareList.Count;
        int piecenum = 0;
        for (int i = 0; i < item.fragnum; i++) {
            if (UnityEngine.Random.Range(0, 10000) < item.fragchance) {
                piecenum++;
            }
        }
        // Pieces are capped by the remaining LastPieceNum and by the chips still lacking. There
        // are none below level 3, and the count is never negative.
        piecenum = Mathf.Min(piecenum, (int)DataManager.Instance.Get(ValueType.LastPieceNum));
        piecenum = Mathf.Min(piecenum, Singleton<EnhanceManager>.Instance.GetLackOfChipNum());
        if (level < 3) {
            piecenum = 0;
        }
        if (piecenum < 0) {
            piecenum = 0;
        }
        m_iCurPieceNum = piecenum;
        int eggnum = 0;
        // An egg is planned only above level 3, when HasEgg is 0 and LastEggNum is above 0, and
        // there is at most one.
        if (level > 3 && DataManager.Instance.Get(ValueType.HasEgg) == 0 && DataManager.Instance.Get(ValueType.LastEggNum) > 0)
            eggnum = 1;
        // Random.Range with ints excludes the maximum, so a config value n > 0 gives 1 to 2n - 1
        // items, n on average. n = 1 always gives 1, and 0 gives none.
        int goldNum = item.moneyitemnum > 0 ? UnityEngine.Random.Range(1, item.moneyitemnum * 2) : 0;
        int bombNum = item.itemnum1 > 0 ? UnityEngine.Random.Range(1, item.itemnum1 * 2) : 0;
        int frozenHandNum = item.itemnum2 > 0 ? UnityEngine.Random.Range(1, item.itemnum2 * 2) : 0;
        int speedDownNum = item.itemnum3 > 0 ? UnityEngine.Random.Range(1, item.itemnum3 * 2) : 0;
        int shrinkNum = item.itemnum4 > 0 ? UnityEngine.Random.Range(1, item.itemnum4 * 2) : 0;
        int enlargeNum = item.itemnum5 > 0 ? UnityEngine.Random.Range(1, item.itemnum5 * 2) : 0;
        int handupNum = item.itemnum6 > 0 ? UnityEngine.Random.Range(1, item.itemnum6 * 2) : 0;
        int handdownNum = item.itemnum7 > 0 ? UnityEngine.Random.Range(1, item.itemnum7 * 2) : 0;
        int specdollnum = rarenum + eggnum + piecenum + goldNum + bombNum + frozenHandNum + speedDownNum + shrinkNum + enlargeNum + handupNum + handdownNum;

        // Gold goes only to Normal and Rare dolls, so the divisor is all dolls minus the specials
        // with the rares added back. For example, 100 dolls with 12 specials, 2 of them rare, give
        // totalgold / 90.
        m_curdollGold = totalgold / (m_iWaveTotalNum - specdollnum + rarenum);

        // The returned values are used as spawn-order indexes in Specdolls, one pool entry for
        // each special doll.
        int[] dolls = AvgRand.Rand(0, m_iWaveTotalNum, specdollnum);
        List<int> doll = new List<int>(dolls);
        // The egg must land in big wave 1, whose spawn indexes are below part1waves * part1dollnum
        // + part1num. The first pool entry below that bound is used. If there is none, a random
        // wave 1 index is taken and the pool's first entry is dropped, so the pool still holds one
        // entry per remaining special.
        if (eggnum > 0) {
            int dollCount = doll.Count;
            int index = item.part1waves * item.part1dollnum + part1num;
            bool find = false;
            int curindex = 0;
            int curindex2 = 0;
            for (int i = 0; i < dollCount; i++) {
                if (doll[i] < index) {
                    find = true;
                    curindex2 = i;
                    curindex = doll[i];
                    break;
                }
            }
            if (!find) {
                curindex = UnityEngine.Random.Range(0, index);
                curindex2 = 0;
            }
            Specdolls[curindex] = DollType.Egg;
            doll.RemoveAt(curindex2);
        }



        // Each loop draws random pool entries until its count is placed, skipping indexes already
        // in Specdolls and removing each entry it uses. The order is rare, then piece, then each
        // item type.
        while (rarenum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.Rare;
                doll.RemoveAt(r);
                rarenum--;
            }
        }

        while (piecenum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.Piece;
                doll.RemoveAt(r);
                piecenum--;
            }
        }


        while (goldNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.GoldItem;
                doll.RemoveAt(r);
                goldNum--;
            }
        }
        while (bombNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.BombItem;
                doll.RemoveAt(r);
                bombNum--;
            }
        }
        while (frozenHandNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.FrozenHandItem;
                doll.RemoveAt(r);
                frozenHandNum--;
            }
        }
        while (speedDownNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.DollSpeedDownItem;
                doll.RemoveAt(r);
                speedDownNum--;
            }
        }
        while (shrinkNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.ShrinkItem;
                doll.RemoveAt(r);
                shrinkNum--;
            }
        }
        while (enlargeNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.EnlargeItem;
                doll.RemoveAt(r);
                enlargeNum--;
            }
        }
        while (handupNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.HandPowerUpItem;
                doll.RemoveAt(r);
                handupNum--;
            }
        }
        while (handdownNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.HandAttackDownItem;
                doll.RemoveAt(r);
                handdownNum--;
            }
        }






        // Spawning counts from 0, so m_iCurNum lines up with the Specdolls indexes.
        m_iCurNum = 0;

        // The board waits 3000 ms before it starts rising.
        StartBoardRaise(3000);
        CreateDollsByLevel((uint)level, m_curBigwave);
    }

    private bool CheckDollEmpty() {
        return m_dolls.Count == 0;
    }


    /// <summary>
    /// Rare keys still to spawn, taken from the front by CreateDolls and CreateGuideRareDolls.
    /// </summary>
    List<int> m_RareList = new List<int>();
    /// <summary>
    /// Picks num rare keys among the current machine's dolls that have a nonzero rateID and are not
    /// yet collected. If fewer candidates exist, all of them are returned in config order.
    /// Otherwise num are drawn without repeats, for example 2 out of 5. No candidates gives an
    /// empty list.
    /// </summary>
    private List<int> CheckRareNum(int num) {
        int maxnum = num;

        List<int> roll = new List<int>();
        for (int i = 0; i < m_activeDolls.Length; i++) {
            List<DollItem> list = JsonConfigManager.Instance.DollsDic[m_activeDolls[i]];
            for (int j = 0; j < list.Count; j++) {
                if (list[j].rateID != 0) {
                    if (!m_GetKeys.Contains(list[j].Key)) {
                        roll.Add(list[j].Key);//收藏仓库里没有
                    }
                }


            }
        }
        if (maxnum > roll.Count) {//能从抽奖里抽出来的稀有的不足指定数量
            maxnum = roll.Count;
            return roll;
        }
        List<int> finallist = new List<int>();
        for (int i = 0; i < maxnum; i++) {
            int p = UnityEngine.Random.Range(0, roll.Count);
            finallist.Add(roll[p]);
            roll.RemoveAt(p);
        }
        return finallist;
    }
    /// <summary>
    /// Doll list of the current machine, set when a round starts and read by RandomDolls and
    /// CheckRareNum.
    /// </summary>
    int[] m_activeDolls;
    /// <summary>
    /// 从当前机器的娃娃中随机取一个
    /// </summary>
    /// <returns></returns>
    private int RandomDolls() {
        return m_activeDolls[UnityEngine.Random.Range(0, m_activeDolls.Length)];
    }
    /// <summary>
    /// Ends the round. It clears the per-round counters and resets the hands. Remaining dolls are
    /// destroyed directly rather than through DestroyDoll, so no catch or wave logic runs. It then
    /// cancels a pending raise and sends the board down in Finish mode until it stops at the start.
    /// </summary>
    public void EndGame() {
        GameFrameWork.Instance.StopDeadlineTwinkle();
        m_iCurPieceNum = 0;
        m_iCurRareList.Clear();
        AdsRareNum = 0;
        AdsClawLevel = 0;
        Singleton< EnhanceManager>.Instance.ClawLevelChanged();

        for (int i = 0; i < m_Hands.Count; i++) {
            m_Hands[i].HandReset();
        }
        for (int i = 0; i < m_dolls.Count; i++) {
            m_dolls[i].Destroyed();
            GameObject.Destroy(m_dolls[i].gameObject);
        }
        m_dolls.Clear();
        InnerTimerHelper.RemoveTimer(GameTimerManager.Instance, ref m_iBoardTimer);
        ResetBoard(false);
    }
    /// <summary>
    /// Refreshes the hand that has the item's ID, or creates a new hand when none matches.
    /// </summary>
    public void ItemChange(ComposeItem item) {
        int id = item.GetID();
        int count = m_Hands.Count;
        for (int i = 0; i < count; i++) {
            if (id == m_Hands[i].GetID()) {
                m_Hands[i].RefreshHand(item);
                return;
            }
        }
        CreateHand(item);
    }
    /// <summary>
    /// At the hand limit, the first hand with a lower level than the item takes the item's level
    /// and ID; if no hand is lower, nothing happens. Below the limit it spawns a HandAnim hand at
    /// the slot for the new count, then respaces all hands. With 2 hands and a range width W, the
    /// new hand starts at min + 3W/4.
    /// </summary>
    void CreateHand(ComposeItem item) {
        if (Singleton< MachineDataManager>.Instance.GetMaxHandNum() <= m_Hands.Count) {
            int count = m_Hands.Count;
            for (int i = 0; i < count; i++) {
                if (item.GetLevel() > m_Hands[i].GetLevel()) {
                    m_Hands[i].SetLevel(item.GetLevel());
                    m_Hands[i].SetID(item.GetID());
                    break;
                }
            }
            return;
        }
        GameObject obj = Resources.Load<GameObject>("HandAnim");
        int curnum = m_Hands.Count + 1;//现在就算上新的应该的。
        float constant = Hand.m_fMaxWidth - Hand.m_fMinWidth;
        float subwidth = constant / (curnum + 1);
        GameObject temp = GameObject.Instantiate(obj);
        Hand hand = temp.GetComponent<Hand>();
        hand.HandInit(item.GetLevel(), item.GetID(), Hand.m_fMinWidth + subwidth * curnum, 2.9f, m_Hands.Count * 0.2f);
        m_Hands.Add(hand);
        AutoSetPosX();
        Singleton<VisualEffectFactory>.Instance.PlayVisualEffect(VisualEffectType.WhiteSmoke, hand.transform.position, 1f, false);
    }
    /// <summary>
    /// Spreads the hands evenly, placing hand i of n at min + W·(i + 1)/(n + 1). For a range of -2
    /// to 2 and 3 hands that is -1, 0 and 1. Whether the state is Waiting is passed on to each
    /// hand.
    /// </summary>
    void AutoSetPosX() {
        bool start = GameFrameWork.Instance.GetGameState() == GameState.Waiting;
        int curnum = m_Hands.Count;
        float subwidth = (Hand.m_fMaxWidth - Hand.m_fMinWidth) / (curnum + 1);
        for (int i = 0; i < curnum; i++) {
            m_Hands[i].SetXOriginePos(Hand.m_fMinWidth + subwidth * (i + 1), start);
        }
    }
    /// <summary>
    /// After removing the hand and respacing, fills the freed slot with the first valid item, in
    /// ItemsManager's sorted order, that no hand holds yet. At most one hand is created.
    /// </summary>
    public void OnHandDestroy(Hand hand) {
        m_Hands.Remove(hand);
        GameObject.Destroy(hand.gameObject);
        AutoSetPosX();
        Singleton<ItemsManager>.Instance.SortList();
        List<ComposeItem> finallist = Singleton<ItemsManager>.Instance.GetVaildItem();
        int count = finallist.Count;
        for (int i = 0; i < count; i++) {
            bool contain = false;
            for (int j = 0; j < m_Hands.Count; j++) {
                if (m_Hands[j].GetID() == finallist[i].GetID()) {
                    contain = true;
                    break;
                }
            }
            if (!contain) {
                CreateHand(finallist[i]);
                break;//一次只建一个
            }
        }
    }
    public void SetAllBombEffectEnable(bool b) {
        for (int i = 0; i < m_Hands.Count; i++) {
            m_Hands[i].SetHandEffectEnable(b);
        }
    }
    public void ChangeAllHands(int level) {
        for (int i = 0; i < m_Hands.Count; i++) {
            m_Hands[i].ChangeHand(level);
        }
    }
    public int GetCurrentLevelTotalDollsNum() {
        return m_iWaveTotalNum;
    }
    /// <summary>
    /// 役买时会用
    /// </summary>
    /// <param name="handcount"></param>
    public void MaxHandNumChanged(int handcount) {//加时会被调用
        if (handcount > m_Hands.Count) {
            List<ComposeItem> finallist = new List<ComposeItem>();
            int count = handcount - m_Hands.Count;
            Singleton<ItemsManager>.Instance.SortList();
            List<ComposeItem> dataList = Singleton<ItemsManager>.Instance.GetVaildItem();
            for (int i = 0; i < dataList.Count; i++) {
                int id = dataList[i].GetID();
                bool contain = false;
                for (int j = 0; j < m_Hands.Count; j++) {
                    if (id == m_Hands[j].GetID()) {
                        contain = true;
                        break;
                    }
                }
                if (!contain) {
                    finallist.Add(dataList[i]);
                    count--;
                }
                if (count <= 0) {
                    break;
                }
            }

            for (int i = 0; i < finallist.Count; i++) {
                CreateHand(finallist[i]);
            }
            Singleton<ItemsManager>.Instance.CheckBoardEffect();
        }
    }
    /// <summary>
    /// Maps a world point through the UI camera onto a layout 2436 units tall, with its width
    /// scaled by the screen aspect. It then shifts y down by 2436, so the top edge is 0 and y is
    /// negative below it. On a 1125 × 2436 screen, the screen point (562.5, 1218) maps to (562.5,
    /// -1218).
    /// </summary>
    Vector2 WorldPointToUIPos(Vector3 worldpos) {
        Vector2 pos = MonoSingleton<GameFrameWork>.Instance.UICamera.WorldToScreenPoint(worldpos);
        Vector2 screensize = CommonMethod.GetScreenSize();
        float width = 2436f * screensize.x / screensize.y;
        Vector2 final = new Vector2(width * pos.x / screensize.x, 2436f * pos.y / screensize.y);
        final.y -= 2436f;
        return final;
    }

    /// <summary>
    /// Height above which a doll or the board sets off the deadline warning.
    /// </summary>
    private static float s_fDyingHeight = 1.1f;

    /// <summary>
    /// Finds the highest normal height among the dolls, newest first, and stops once one passes
    /// s_fDyingHeight. The warning starts when a doll or the board is above the line and stops once
    /// both are below. Each call is made only when the dying state changes, and -3 is the floor
    /// when there are no dolls.
    /// </summary>
    void CheckDying() {
        int count = m_dolls.Count;
        float maxHeight = -3f;
        for (int i = count - 1; i >= 0; i--) {
            float h = m_dolls[i].GetNormalHeight();
            maxHeight = h > maxHeight ? h : maxHeight;
            if (maxHeight > s_fDyingHeight) {
                break;
            }
        }
        bool bDying = GameFrameWork.Instance.IsDying();
        if (maxHeight > s_fDyingHeight || m_buttomBoard.transform.position.y > s_fDyingHeight) {
            if (!bDying) {
                GameFrameWork.Instance.StartDeadlineTwinkle();
            }
        } else {
            if (bDying) {
                GameFrameWork.Instance.StopDeadlineTwinkle();
            }
        }
    }
    /// <summary>
    /// 新手教学时调用
    /// </summary>
    /// <param name="totalgold"></param>
    public void StartGuideGame(BigValue totalgold, bool isRare) {
        m_WaveNums.Clear();
        m_NewDollList.Clear();
        m_iPieces = 0;
        m_totalGold = BigValue.s_zero;
        Specdolls.Clear();
        int level = (int)DataManager.Instance.Get(ValueType.Level);
        m_activeDolls = Singleton<MachineDataManager>.Instance.GetMachineItem().DollList;
        m_curBigwave = 1;
        m_curSmallwave = 1;
        m_iCurNum = 0;
        m_bSpeedDown = false;

        levelItem item = GetLevelItem((uint)level);

        int part1num = 1; //第一个为稀有或者碎片
        int part2num = (int)((1f + UnityEngine.Random.Range(-0.33f, 0.33f)) * item.part2num);
        int part3num = (int)((1f + UnityEngine.Random.Range(-0.33f, 0.33f)) * item.part3num);
        m_WaveNums.Add(part1num);
        m_WaveNums.Add(part2num);
        m_WaveNums.Add(part3num);

        m_iWaveTotalNum = item.part1waves * item.part1dollnum + item.part2waves * item.part2dollnum + item.part3waves * item.part3dollnum + part1num + part2num + part3num;
        // With isRare, one rare is taken without rolling. Ad rares are still added, up to
        // item.rarenum.
        int rarenum = 1;
        if (!isRare) {
            rarenum = 0;
            for (int i = 0; i < item.rarenum; i++) {
                if (UnityEngine.Random.Range(0, 10000) < item.rarechance) {
                    rarenum++;
                }
            }
        }
        if (AdsRareNum > 0) {
            rarenum = Mathf.Min(item.rarenum, rarenum + AdsRareNum);
        }
        Debug.LogError("rarenum1:" + rarenum);
        m_RareList = new List<int>();
        if (rarenum > 0) {
            m_RareList = CheckRareNum(rarenum);
            m_iCurRareList = new List<int>(m_RareList);
        }
        rarenum = m_RareList.Count;
        Debug.LogError("rarenum2:" + rarenum);
        int piecenum = 0;
        Singleton< EnhanceManager>.Instance.GetLackOfChipNum();
        if (!isRare) {
            piecenum = 1;
            DataManager.Instance.SetValue(ValueType.LastPieceNum, CommonValues.s_iDailyPieceNum);
        }

        m_iCurPieceNum = piecenum;
        int goldNum = item.moneyitemnum > 0 ? UnityEngine.Random.Range(1, item.moneyitemnum * 2) : 0;
        int bombNum = item.itemnum1 > 0 ? UnityEngine.Random.Range(1, item.itemnum1 * 2) : 0;
        int frozenHandNum = item.itemnum2 > 0 ? UnityEngine.Random.Range(1, item.itemnum2 * 2) : 0;
        int speedDownNum = item.itemnum3 > 0 ? UnityEngine.Random.Range(1, item.itemnum3 * 2) : 0;
        int shrinkNum = item.itemnum4 > 0 ? UnityEngine.Random.Range(1, item.itemnum4 * 2) : 0;
        int enlargeNum = item.itemnum5 > 0 ? UnityEngine.Random.Range(1, item.itemnum5 * 2) : 0;
        int handupNum = item.itemnum6 > 0 ? UnityEngine.Random.Range(1, item.itemnum6 * 2) : 0;
        int handdownNum = item.itemnum7 > 0 ? UnityEngine.Random.Range(1, item.itemnum7 * 2) : 0;
        int specdollnum = rarenum + piecenum + goldNum + bombNum + frozenHandNum + speedDownNum + shrinkNum + enlargeNum + handupNum + handdownNum;

        m_curdollGold = totalgold / (m_iWaveTotalNum - specdollnum + rarenum);

        int[] dolls = AvgRand.Rand(0, m_iWaveTotalNum, specdollnum);
        List<int> doll = new List<int>(dolls);
        // Slot 0 must be in the pool for the forced first doll. Overwriting the first entry keeps
        // the pool size unchanged.
        if (!doll.Contains(0)) {
            doll[0] = 0;
        }

        if (isRare) {
            Specdolls[0] = DollType.Rare;
            // List<int>.Remove removes the value 0 wherever it sits in the pool, unlike RemoveAt,
            // which removes by position.
            doll.Remove(0);
            rarenum--;
            while (piecenum > 0) {
                int r = UnityEngine.Random.Range(0, doll.Count);
                if (!Specdolls.ContainsKey(doll[r])) {
                    Specdolls[doll[r]] = DollType.Piece;
                    doll.RemoveAt(r);
                    piecenum--;
                }
            }
        } else {
            // Without isRare, piecenum is 1, so this forced Piece uses it up and only the rolled
            // rares are spread.
            Specdolls[0] = DollType.Piece;
            doll.Remove(0);
            piecenum--;
            while (rarenum > 0) {
                int r = UnityEngine.Random.Range(0, doll.Count);
                if (!Specdolls.ContainsKey(doll[r])) {
                    Specdolls[doll[r]] = DollType.Rare;
                    doll.RemoveAt(r);
                    rarenum--;
                }
            }
        }



        while (goldNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.GoldItem;
                doll.RemoveAt(r);
                goldNum--;
            }
        }
        while (bombNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.BombItem;
                doll.RemoveAt(r);
                bombNum--;
            }
        }
        while (frozenHandNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.FrozenHandItem;
                doll.RemoveAt(r);
                frozenHandNum--;
            }
        }
        while (speedDownNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.DollSpeedDownItem;
                doll.RemoveAt(r);
                speedDownNum--;
            }
        }
        while (shrinkNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.ShrinkItem;
                doll.RemoveAt(r);
                shrinkNum--;
            }
        }
        while (enlargeNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.EnlargeItem;
                doll.RemoveAt(r);
                enlargeNum--;
            }
        }
        while (handupNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.HandPowerUpItem;
                doll.RemoveAt(r);
                handupNum--;
            }
        }
        while (handdownNum > 0) {
            int r = UnityEngine.Random.Range(0, doll.Count);
            if (!Specdolls.ContainsKey(doll[r])) {
                Specdolls[doll[r]] = DollType.HandAttackDownItem;
                doll.RemoveAt(r);
                handdownNum--;
            }
        }








        m_iCurNum = 0;

        StartBoardRaise(3000);

        CreateGuideDollsByLevel((uint)level, m_curBigwave, isRare);
    }
    /// <summary>
    /// 新手教学:根据关卡随机反正玩家的小球，(暂时没血条的额外血量)
    /// </summary>
    /// <param name="level"></param>
    public void CreateGuideDollsByLevel(uint level, int wave, bool isRare) {
        m_Curlevel = level;
        levelItem item = GetLevelItem(level);
        List<BigValue> dolls = new List<BigValue>();
        HDebug.Log("level:" + level + "Wave:" + wave, false);
        m_basehp = new BigValue(item.levelbasehp);
        int dollnum = m_WaveNums[wave - 1];
        if (wave == 1) {//一定掉下到爪子不会爆。。
            dolls.Add(new BigValue(39));
            m_fdollrate = item.part1rate / 1000.0f;

            m_iwaves = item.part1waves;
            m_iwavetotalhp = new BigValue(item.part1totalhp);
            m_iwavedollnum = item.part1dollnum;
        } else if (wave == 2) {
            dolls = CreateDollsFromTotalHP(new BigValue(item.part2hp), dollnum, m_basehp);
            m_fdollrate = item.part2rate / 1000.0f;
            m_iwaves = item.part2waves;
            m_iwavetotalhp = new BigValue(item.part2totalhp);
            m_iwavedollnum = item.part2dollnum;
        } else if (wave == 3) {
            dolls = CreateDollsFromTotalHP(new BigValue(item.part3hp), dollnum, m_basehp);
            m_fdollrate = item.part3rate / 1000.0f;
            m_iwaves = item.part3waves;
            m_iwavetotalhp = new BigValue(item.part3totalhp);
            m_iwavedollnum = item.part3dollnum;
        }

        m_lastCreateTime = 0;
        m_curSmallwave = 1;
        HDebug.Log("DollCount:" + dolls.Count, false);
        if (wave == 1) {
            CreateGuideRareDolls(dolls, isRare);
        } else if (wave == 2) {
            m_bSpeedDown = true;
            UIControlManager.Instance.JumpToPanel(PanelType.Warning, 2);
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_WaveWarning);
            InnerTimerHelper.AddTimer(GameTimerManager.Instance, 800, (x) => {
                CreateDolls(dolls);
                m_bSpeedDown = false;
            }, this);
        } else if (wave == 3) {
            m_bSpeedDown = true;
            UIControlManager.Instance.JumpToPanel(PanelType.Warning, 3);
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_WaveWarning);
            InnerTimerHelper.AddTimer(GameTimerManager.Instance, 800, (x) => {
                CreateDolls(dolls);
                m_bSpeedDown = false;
            }, this);
        }
    }
    /// <summary>
    /// Spawns the guide's first doll at once, using only dolls[0]: a Rare from the front of
    /// m_RareList or a Piece. The doll is placed at the x of the last hand in m_Hands, so it needs
    /// at least one hand, and for isRare a nonempty m_RareList. Incrementing m_iCurNum marks slot 0
    /// as used, so CreateDolls continues from slot 1.
    /// </summary>
    private void CreateGuideRareDolls(List<BigValue> dolls, bool isRare) {
        int count = dolls.Count;
        int dollNum = RandomDolls();
        int key = DataManager.Instance.GetDollsSkinKey(dollNum);
        GameObject obj = null;
        Doll doll = null;
        DollType type = DollType.Normal;
        if (isRare) {
            type = DollType.Rare;
            key = m_RareList[0];
            m_RareList.RemoveAt(0);
            obj = GameObject.Instantiate(m_objdic[key]);
            doll = obj.AddComponent<RareDoll>();
            Singleton<ReportManager>.Instance.Report<ResType, Amount<int>>(ReportType.ResGenerate, ResType.RareDoll, 1);
        } else {
            type = DollType.Piece;
            obj = GameObject.Instantiate(Resources.Load<GameObject>("Doll_0_1"));
            doll = obj.AddComponent<ItemDoll>();
            Singleton<ReportManager>.Instance.Report<ResType, Amount<int>>(ReportType.ResGenerate, ResType.Chip, 1);
        }
        float y = m_buttomBoard.transform.position.y + 0.2f;
        obj.transform.SetParent(m_parent);
        obj.transform.position = new Vector3(m_Hands[m_Hands.Count - 1].transform.position.x, y, 0f);//抓手的位置
        float angle = UnityEngine.Random.Range(-180f, 180f);
        obj.transform.localRotation = Quaternion.Euler(0, 0, angle);
        doll.DollInit(dolls[0], key, type, GetDollIndex());
        m_dolls.Add(doll);

        m_iCurNum++;
    }
}
