/*
 * Runs the main idle screen of a claw-machine game. It covers the start button and level strip, a
 * machine-skinned main button with cat earnings, claw buying and a sale bin, a hatching bonus egg,
 * a column of timed buff icons, slide-in popup tips and five level-gated tutorial guides. Init
 * must run first, because it finds every child transform and builds the current MainBtn through
 * ChangeBtnSkin. OnPanelShow and OnPanelHide register and deregister the panel with the tips and
 * time managers. Unity's per-frame Update drives the egg countdown, the drag-guide timer, the
 * level fly-in animation and, about every sixth frame, the sale-bin and double-earn checks. Most
 * actions go out to shared singletons such as DataManager, PlayerGuide, UIControlManager and
 * GameFrameWork.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RalriDor;

namespace DaldeTro
{
    /// <summary>
    /// Takes guide step notifications for five guide types, only while CheckGuideRegist has
    /// registered it for each. It gets tip and red-point callbacks after OnPanelShow registers it
    /// with TipsManager, and daily refresh calls through IDailyRefresh.
    /// </summary>
    public class MainPanel : PanelBase, ITipsCallBack, IGuideNotify<BasicGuideStep>, IGuideNotify<RareDollGuideStep>, IGuideNotify<EggGuideStep>, IGuideNotify<UpgradeMachineGuideStep>, IGuideNotify<UpgradeClawGuideStep>, IDailyRefresh
    {
        #region Init

        /// <summary>
        /// Timer shared by the rare-doll, upgrade-claw and boss guides. Each removes the pending
        /// timer before adding its own, so at most one of these unpause timers is tracked at a
        /// time. The callbacks reset the id to 0 once they fire.
        /// </summary>
        private int m_iGuideTimerID;

        //Main button
        private Button m_menuBtn;
        private Button m_startBtn;

        /// <summary>
        /// Shown by StartGame and hidden again by its delayed timer callback.
        /// </summary>
        private Transform m_startEff;//开始游戏后的加载特效

        //Level
        private GameObject m_preLevelObj;
        private GameObject m_currentLevelObj;
        private GameObject m_nextLevelObj;

        private Transform m_preLevelBossTrans;
        private Transform m_currentLevelBossTrans;
        private Transform m_nextLevelBossTrans;

        private Text m_preLevelTxt;
        private Text m_currentLevelTxt;
        private Text m_nextLevelTxt;

        /// <summary>
        /// In-round level HUD: the level number, a remaining-doll progress bar, a boss marker and a
        /// percentage text. OnLevelStopFly fills it and OnDollCatched updates it.
        /// </summary>
        private Transform m_currentLevelTrans;
        private Text m_currentLevelTransTxt;
        private Image m_currentDollsProgress;
        private Transform m_currentLevelIsBoss;
        private Text m_currentDollsNumTxt;

        /// <summary>
        /// Widget for the rare-doll ad offer. RefreshAdsGetRare switches it between three layouts:
        /// button plus shifted text, text only, or hidden.
        /// </summary>
        private Transform m_adsRareTrans;
        private RectTransform m_adsRareText;
        private Button m_adsRareBtn;

        /// <summary>
        /// Red dot on the menu button. ITipsCallBack.RedPointSet sets its visibility and count
        /// text; InitRedPoint sets only its visibility.
        /// </summary>
        private Transform m_menuRedPoint;
        private Text m_menuRedPointCount;

        //fly level
        private Vector3 m_reducePowerFlyTxtPos = Vector3.zero;

        private Transform m_flyLevelTrans;
        private Transform m_flyLevelBossTrans;
        private Text m_flyLevelTxt;
        /// <summary>
        /// Endpoints in local space for the level fly-in. Update lerps the FlyLevel transform from
        /// m_flyLevelOriginPos to m_flyLevelTargetPos.
        /// </summary>
        private Vector3 m_flyLevelTargetPos = Vector3.zero;
        private Vector3 m_flyLevelOriginPos = Vector3.zero;

        private Transform m_adsTipsTran;

        //PopUp Tips
        private Dictionary<PopUpTipsType, PopUpTipsItem> m_dictPopUpTips = new Dictionary<PopUpTipsType, PopUpTipsItem>();

        //Main Btn
        private Transform m_mainBtnRoot;
        /// <summary>
        /// Machine IDs whose MainBtn instances are still alive, in creation order. ChangeBtnSkin
        /// keeps at most two and releases the oldest when a third is built.
        /// </summary>
        private Queue<int> m_IDQueue = new Queue<int>();
        /// <summary>
        /// Maps machine ID to its MainBtn. An evicted ID stays in the map with a null value.
        /// </summary>
        private Dictionary<int, MainBtn> m_dictMainBtn = new Dictionary<int, MainBtn>();
        /// <summary>
        /// The MainBtn currently shown. Every main-button call from this panel goes through it.
        /// </summary>
        private MainBtn m_mainBtn;
        private Vector3 m_flyTextPos = Vector3.zero;

        //StartEffect
        private int m_iStartEffTimerID;

        /// <summary>
        /// Seconds counted in Update while m_bDragged is set. Once past 1 second the basic guide's
        /// Drag step is sent.
        /// </summary>
        private float m_fDragTime;
        private bool m_bDragged;
        /// <summary>
        /// Level captured by ShowLevel. ShowCurrentLevel and OnLevelStopFly use it for the fly text
        /// and boss lookups.
        /// </summary>
        private int m_iCurrentLevel;
        /// <summary>
        /// Dolls still left in the current round, counted down by OnDollCatched from the total that
        /// OnLevelStopFly fetches.
        /// </summary>
        private int m_iCurrentLevelDollsNum;
        private int m_iCurrentLevelTotalDollsNum;
        /// <summary>
        /// One fifth of the max earn window, in minutes. RefreshCat uses it as the bucket width for
        /// the six cat-coin states.
        /// </summary>
        private int m_iTimeIntervalBaseMinutes;
        private int m_iPlayAniTimeID;
        /// <summary>
        /// True while the level fly-in animation runs. Update clears it when m_fFlyTime runs out
        /// and then calls OnLevelStopFly.
        /// </summary>
        private bool m_bIsFlying;
        /// <summary>
        /// Time.frameCount at the last run of UpdatePerFiveFrame's body.
        /// </summary>
        private int m_iFrameCount;
        private BonusEgg m_bonusEgg;
        /// <summary>
        /// Zeroed in Init so ChangeBtnSkin builds a button for the configured machine, unless that
        /// machine's ID is also 0.
        /// </summary>
        private int m_iCurrentMahcineID;
        /// <summary>
        /// Default only: Init overwrites it with 60 times CommonValues.s_iMaxEarnHours.
        /// RefreshCatEarn asserts that intervals stay within it.
        /// </summary>
        private ulong m_iMaxEarnMinutes = 480;
        /// <summary>
        /// Seconds left in the level fly-in. It starts at 0.5 and is -1 when idle.
        /// </summary>
        private float m_fFlyTime = -1f;
        /// <summary>
        /// While true, UpdatePerFiveFrame polls the double-earn state. It turns off the first time
        /// the check reports false, and StartMultiEarnCheck turns it back on.
        /// </summary>
        private bool m_bNeedCheckDoubleEarn = true;

        //main classes
        class BonusEgg
        {
            /// <summary>
            /// Wraps the egg button. The egg starts hidden. A click plays a sound, opens the egg
            /// reward panel and advances the egg guide's ClickEgg step, in that order.
            /// </summary>
            public BonusEgg(Transform trans)
            {
                m_trans = trans;
                m_trans.gameObject.SetActive(false);

                m_button = m_trans.Find("Button").GetComponent<Button>();
                m_button.onClick.RemoveAllListeners();
                m_button.onClick.AddListener(() =>
                {
                    MonoSingleton<SyviBex.AudioManager>.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
                    OnEggClick();
                    Singleton<PlayerGuide>.Instance.Step(GuideType.EggGuide, EggGuideStep.ClickEgg);
                });

                m_timeTxt = m_trans.Find("Time").GetComponent<Text>();
                m_eggIcon = m_trans.Find("Button/egg").gameObject;
            }

            public bool GetVisible()
            {
                return m_bVisible;
            }

            /// <summary>
            /// Clears m_bTimeUp on every change, so the countdown is checked again. Calling
            /// UpdateEgg straight away fills the time text before the next frame.
            /// </summary>
            public void SetVisible(bool visible)
            {
                m_bVisible = visible;
                m_bTimeUp = false;
                if (visible)
                {
                    Show();
                }
                else
                {
                    Hide();
                }

                UpdateEgg();
            }

            private void Show()
            {
                // Clears any tilt left from a previous shake, so a re-shown egg starts upright.
                m_eggIcon.transform.localRotation = Quaternion.Euler(Vector3.zero);
                m_trans.gameObject.SetActive(true);
            }

            private void Hide()
            {
                m_trans.gameObject.SetActive(false);
            }

            /// <summary>
            /// Always opens EggRewardPanel. The egg is opened as well only when the countdown had
            /// already reached zero.
            /// </summary>
            private void OnEggClick()
            {
                EggRewardPanel pan = Singleton<UIControlManager>.Instance.JumpToPanel<EggRewardPanel>(PanelType.EggReward);
                if (m_bTimeUp)
                {
                    pan.OpenEgg();
                }
            }

            /// <summary>
            /// Called every frame from MainPanel.Update and does nothing while hidden. The egg has
            /// two phases: a countdown to DataManager.m_nextEggTime, then a shake. Once m_bTimeUp
            /// is set the countdown is not checked again until SetVisible runs.
            /// </summary>
            public void UpdateEgg()
            {
                if (m_bVisible)
                {
                    if (!m_bTimeUp)
                    {
                        System.DateTime now = CommonMethod.GetNow();
                        System.DateTime nextEggTime = Singleton<DataManager>.Instance.m_nextEggTime;
                        if (System.DateTime.Compare(now, nextEggTime) < 0)
                        {
                            m_bTimeUp = false;
                            System.TimeSpan sp = nextEggTime - now;
                            // Shows the remaining time as hours:minutes:seconds, with hours taken
                            // from TotalHours and not capped at 24. For example, 1 day 2 h 5 min 9
                            // s shows as "26:05:09".
                            m_timeTxt.text = ((int)sp.TotalHours).ToString().PadLeft(2, '0') + ":" + sp.Minutes.ToString().PadLeft(2, '0') + ":" + sp.Seconds.ToString().PadLeft(2, '0');
                        }
                        else
                        {
                            m_bTimeUp = true;
                            m_timeTxt.text = "可开启";
                        }
                    }
                    else
                    {
                        // Shake phase. Every s_fInterval (0.1 s) a new target tilt is picked, and
                        // between picks the icon rotates toward it at a fixed angular speed.
                        float deltaTime = Time.deltaTime;
                        m_fIntervalTimer -= deltaTime;
                        if (m_fIntervalTimer <= 0.0f)
                        {
                            // The int overload of Random.Range returns 0 to 59. The sign
                            // alternates on each pick, so the egg tips left and right in turn.
                            float baseAngle = UnityEngine.Random.Range(0, 60);
                            baseAngle = m_bShakeFlag ? baseAngle : -baseAngle;
                            m_bShakeFlag = !m_bShakeFlag;
                            // DeltaAngle maps the 0–360 euler angle into -180..180, so 350° reads
                            // as -10°. Without it the speed would come out wrong by a full turn.
                            float curAngle = Mathf.DeltaAngle(0f, m_eggIcon.transform.localEulerAngles.z);
                            // Speed that reaches the target in one interval. For example, a target
                            // of 40° from a current -10° gives (40 - (-10)) / 0.1 = 500°/s. The
                            // frame that picks a new target does not rotate.
                            m_fTargetAngleSpeed = (baseAngle - curAngle) / s_fInterval;
                            m_fIntervalTimer = s_fInterval;
                        }
                        else
                        {
                            float curAngle = Mathf.DeltaAngle(0f, m_eggIcon.transform.localEulerAngles.z);
                            m_eggIcon.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, curAngle + m_fTargetAngleSpeed * deltaTime));
                        }
                    }
                }
            }

            private static readonly float s_fInterval = 0.1f;

            private Transform m_trans;

            private Button m_button;

            private bool m_bVisible;

            private Text m_timeTxt;

            private bool m_bTimeUp;

            private GameObject m_eggIcon;
            /// <summary>
            /// Countdown until the next target pick, in seconds. It starts at 0, so the first
            /// shaking frame picks at once.
            /// </summary>
            private float m_fIntervalTimer;
            private float m_fTargetAngleSpeed;
            private bool m_bShakeFlag = true;
        }

        /// <summary>
        /// One instance of the machine-skinned main button prefab. It holds the cat-earn button
        /// with its six coin images, the buy-claw button and price, the enhance button and the
        /// auto-toggling sale bin.
        /// </summary>
        class MainBtn
        {
            private enum EnhanceBtnFunc
            {
                Open,
                Tips
            }

            /// <summary>
            /// The sale bin stays closed this long and then opens by itself, in SaleBtnUpdate. It
            /// is measured in real seconds.
            /// </summary>
            private static float m_fSaleBtnOpenInterval = 5.0f;
            /// <summary>
            /// Once open, the bin closes again after this many real seconds.
            /// </summary>
            private static float m_fSaleBtnCloseInterval = 5.0f;

            /// <summary>
            /// Instantiates the prefab under root and wires its children. The Find paths used here
            /// must all exist in every skin prefab, or GetComponent is called on a null child. The
            /// fly-text position is read only once, here.
            /// </summary>
            public MainBtn(GameObject prefab, Transform root, MainPanel pan)
            {
                m_mainPanel = pan;

                GameObject obj = GameObject.Instantiate(prefab);
                m_trans = obj.transform;
                m_trans.SetParent(root);
                m_trans.localScale = Vector3.one;
                m_trans.localPosition = Vector3.zero;

                m_catBtn = m_trans.Find("CatBtn").GetComponent<Button>();
                m_catBtn.onClick.RemoveAllListeners();
                m_catBtn.onClick.AddListener(() => { OnCatClick(); });
                m_flyTextPos = m_catBtn.transform.Find("FlyTxtPos").position;

                m_catImageList.Clear();
                // Collects Coin0..Coin5, one per lit state. s_iCatStateNum (6) is the outer
                // class's static field.
                for (int i = 0; i < s_iCatStateNum; ++i)
                {
                    m_catImageList.Add(m_trans.Find("Coin/Coin" + i.ToString()));
                }

                m_earnNum = m_trans.Find("CatBtn/Earn").GetComponent<Text>();
                m_earnNumTxt = m_trans.Find("CatBtn/Earn/NumText").GetComponent<Text>();

                m_goldFullAni = m_trans.Find("CatBtn/Full");
                m_goldFullAni.gameObject.SetActive(false);
                m_goldNotFullAni = m_trans.Find("CatBtn/NotFull");
                m_goldNotFullAni.gameObject.SetActive(false);
                m_multiEarnEff = m_trans.Find("MultiEarnEffect");
                m_multiEarnEff.gameObject.SetActive(false);

                m_buyBtn = m_trans.Find("BuyBtn").GetComponent<Button>();
                m_buyBtn.onClick.RemoveAllListeners();
                m_buyBtn.onClick.AddListener(BuyButtonClick);
                m_buyLevelTxt = m_trans.Find("BuyBtn/BuyLevel").GetComponent<Text>();
                m_buyMoneyTxt = m_trans.Find("BuyMoney").GetComponent<Text>();

                m_enhanceBtn = m_trans.Find("EnhanceBtn").GetComponent<Button>();
                m_enhanceBtn.onClick.RemoveAllListeners();
                m_enhanceBtn.onClick.AddListener(() => { OnEnhanceBtnClick(); });
                m_enhanceBtnImg = m_enhanceBtn.transform.Find("EnhanceBtn").GetComponent<Image>();
                m_enhanceEffect = m_enhanceBtn.transform.Find("EnhanceEffect").gameObject;

                m_rubbishBinBtn = m_trans.Find("RubbishBinBtn").GetComponent<Button>();
                m_rubbishBinBtn.onClick.RemoveAllListeners();
                // The bubble panel is fetched once and captured by the rubbish-bin click handler.
                // A click forces the bin open without its small bubble and shows the hint bubble.
                BubblePanel bubblePanel = Singleton<UIControlManager>.Instance.GetPanel<BubblePanel>(PanelType.Bubble);
                m_rubbishBinBtn.onClick.AddListener(() =>
                {
                    OpenSaleBtn(false);
                    bubblePanel.ShowBubble(BubbleType.RubbishBin, "把勾爪拖到此处可以换取少量金币");
                });

                m_saleBtnOpen = m_trans.Find("SaleOpen").gameObject;
                m_saleBtnOpen.gameObject.SetActive(false);
                m_saleBtnClose = m_trans.Find("SaleClose").gameObject;
                m_saleBtnClose.gameObject.SetActive(true);
                m_saleBubble = m_trans.Find("SaleBubble").gameObject;
                m_saleBubble.gameObject.SetActive(false);
                // Starts the timer, so the bin auto-opens m_fSaleBtnOpenInterval seconds after
                // creation.
                m_fLastSaleBtnChangTime = Time.realtimeSinceStartup;
            }

            /// <summary>
            /// Drops all references and destroys the instantiated object. The instance must not be
            /// used afterwards; ChangeBtnSkin calls this only for evicted buttons.
            /// </summary>
            public void Release()
            {
                m_mainPanel = null;
                m_catBtn = null;
                m_catImageList = null;
                m_earnNum = null;
                m_earnNumTxt = null;
                m_goldFullAni = null;
                m_goldNotFullAni = null;
                m_multiEarnEff = null;
                m_buyBtn = null;
                m_buyLevelTxt = null;
                m_buyMoneyTxt = null;
                m_enhanceBtn = null;
                m_enhanceBtnImg = null;
                m_enhanceEffect = null;
                m_rubbishBinBtn = null;
                m_saleBtnOpen = null;
                m_saleBtnClose = null;
                m_saleBubble = null;

                GameObject.Destroy(m_trans.gameObject);
                m_trans = null;
            }

            public void Show()
            {
                m_trans.gameObject.SetActive(true);
            }

            public void Hide()
            {
                m_trans.gameObject.SetActive(false);
            }

            public Vector3 GetFlyTextPos()
            {
                return m_flyTextPos;
            }

            /// <summary>
            /// 设置猫猫球功能
            /// </summary>
            /// <param name="func">功能选项</param>
            public void SetCatBtnFunc(CatBtnFunc func)
            {
                // Chooses what a cat-button click does. RefreshCat sets it from the stored
                // earnings and the elapsed time.
                m_eCatBtnFunc = func;
            }

            /// <summary>
            /// 设置猫猫球状态
            /// </summary>
            /// <param name="num">猫猫球的状态数量（0~5）</param>
            public void SetCatCoin(int num)
            {
                // Lights the first num coin images and hides the rest: 0 hides all, 6 lights all
                // six. m_iCatCoinNum starts at -1, so the first call always applies. Later calls
                // with the same value are skipped.
                if (m_iCatCoinNum != num)
                {
                    m_iCatCoinNum = num;
                    for (int i = 0; i < s_iCatStateNum; ++i)
                    {
                        if (i < m_iCatCoinNum)
                        {
                            m_catImageList[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            m_catImageList[i].gameObject.SetActive(false);
                        }
                    }
                }
            }

            private void OnCatClick()
            {
                switch (m_eCatBtnFunc)
                {
                    case CatBtnFunc.CollectEarn:
                        // The fly text shows CatEarn as it was before CollectCatEarn runs, so it
                        // matches the amount collected.
                        MonoSingleton<GameFrameWork>.Instance.CreateUIFlyText("+" + Singleton<DataManager>.Instance.Get(BigValueType.CatEarn).ToIntString(), m_flyTextPos, MoneyType.Coin);
                        MonoSingleton<GameFrameWork>.Instance.FlyGoldEffect(m_flyTextPos, 0.5f);
                        Singleton<TimeDataManager>.Instance.CollectCatEarn(1);
                        break;
                    case CatBtnFunc.WatchAD:
                        // Goes through the owning panel to open the earn popup.
                        m_mainPanel.ShowEarnPopUp();
                        break;
                    case CatBtnFunc.openCollection:
                        MonoSingleton<SyviBex.AudioManager>.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
                        Singleton<UIControlManager>.Instance.JumpToPanel<CollectionPanel>(PanelType.Collection);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// 设置收益文本
            /// </summary>
            /// <param name="str">数值</param>
            public void SetEarnNum(string str)
            {
                m_earnNumTxt.text = str;
                m_earnNum.text = m_earnNumTxt.text;
            }

            /// <summary>
            /// Toggles either the full or the not-full gold animation; the other one is left as it
            /// is.
            /// </summary>
            public void SetGoldAni(bool isFull, bool active)
            {
                if (isFull)
                {
                    m_goldFullAni.gameObject.SetActive(active);
                }
                else
                {
                    m_goldNotFullAni.gameObject.SetActive(active);
                }
            }

            /// <summary>
            /// Keeps the price for BuyButtonClick and redraws level and price. It also syncs the
            /// double-earn effect with CommonMethod.DoubleEarnCheck.
            /// </summary>
            public void RefreshBuyButton(int buyLevel, BigValue buyMoney)
            {
                m_lBuyMoney = buyMoney;
                m_buyLevelTxt.text = buyLevel.ToString();
                m_buyMoneyTxt.text = buyMoney.ToIntString();

                bool isDoubleEarn = CommonMethod.DoubleEarnCheck();
                SetMultiEarnEffActive(isDoubleEarn);
            }

            public void SetMultiEarnEffActive(bool active)
            {
                m_multiEarnEff.gameObject.SetActive(active);
            }

            /// <summary>
            /// Rejects the purchase with a fail sound and bubble if money is below the stored
            /// price, or if the item grid is full. Otherwise it rolls a claw level from the current
            /// max level, adds the item and only then deducts the price.
            /// </summary>
            private void BuyButtonClick()
            {
                if (Singleton<DataManager>.Instance.Get(BigValueType.Money) < m_lBuyMoney)
                {
                    BubblePanel bubblePanel = Singleton<UIControlManager>.Instance.GetPanel<BubblePanel>(PanelType.Bubble);
                    MonoSingleton<SyviBex.AudioManager>.Instance.PlaySound(SyviBex.SoundType.Sound_ClickFail);
                    bubblePanel.ShowBubble(BubbleType.Cat, "金币不足，无法抽取勾爪");
                    return;
                }

                if (Singleton<ItemsManager>.Instance.IsFull())
                {
                    BubblePanel bubblePanel = Singleton<UIControlManager>.Instance.GetPanel<BubblePanel>(PanelType.Bubble);
                    MonoSingleton<SyviBex.AudioManager>.Instance.PlaySound(SyviBex.SoundType.Sound_ClickFail);
                    bubblePanel.ShowBubble(BubbleType.Cat, "勾爪太多，请先合成以释放空间");
                    return;
                }

                Singleton<PlayerGuide>.Instance.Step(GuideType.BasicGuide, BasicGuideStep.BuyClaw);

                int maxLevel = Singleton<ItemsManager>.Instance.GetMaxLevel();
                int random = UnityEngine.Random.Range(0, 100);
                // Base level is six below the highest owned level, never below 1. With maxLevel
                // under 6 the result is always level 1 with no critical.
                int createLevel = Mathf.Max(1, maxLevel - 6);
                CriticalType critical = CriticalType.None;

                // Max level exactly 6 gives base level 1, with a 5% chance (random 0–4) of level 2
                // as a small critical.
                if (maxLevel == 6)
                {
                    if (random < 5)//5%出2级
                    {
                        createLevel = 2;
                        critical = CriticalType.Small;
                    }
                }
                else if (maxLevel > 6)
                {
                    if (random < 5)//5%几率稀有
                    {
                        createLevel = createLevel + 2;
                        critical = CriticalType.Big;
                    }
                    else if (random < 30)//25%出2级上限，剩余70%出1级上限
                    {
                        ++createLevel;
                        critical = CriticalType.Small;
                    }
                }

                Singleton<MissionManager>.Instance.OnMissionChanged(MissionType.BuyCraw);
                Singleton<ItemsManager>.Instance.AddItem(createLevel, critical);
                Singleton<DataManager>.Instance.ReduceBigValue(BigValueType.Money, m_lBuyMoney);
            }

            /// <summary>
            /// Active: white icon, visible effect, clicks open the enhance selection. Inactive:
            /// black icon, clicks only show a hint message.
            /// </summary>
            public void SetEnhanceBtn(bool active)
            {
                m_enhanceEffect.SetActive(active);
                if (active)
                {
                    m_enhanceBtnImg.color = Color.white;
                    m_eEnhanceBtnFunc = EnhanceBtnFunc.Open;
                }
                else
                {
                    m_enhanceBtnImg.color = Color.black;
                    m_eEnhanceBtnFunc = EnhanceBtnFunc.Tips;
                }
            }

            /// <summary>
            /// Open also advances the upgrade-claw guide's ClickEnhancBtn step.
            /// </summary>
            private void OnEnhanceBtnClick()
            {
                switch (m_eEnhanceBtnFunc)
                {
                    case EnhanceBtnFunc.Open:
                        Singleton<UIControlManager>.Instance.JumpToPanel<EnhanceSelectPanel>(PanelType.EnhanceSelect);
                        MonoSingleton<SyviBex.AudioManager>.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
                        Singleton<PlayerGuide>.Instance.Step(GuideType.UpgradeClawGuide, UpgradeClawGuideStep.ClickEnhancBtn);
                        break;
                    case EnhanceBtnFunc.Tips:
                        MessageUtil.ShowMessageTip("获得第一块拼图后解锁");
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// World position used by guides to place a highlight through
            /// Camera.main.WorldToScreenPoint.
            /// </summary>
            public Vector3 GetEnhanceBtnPos()
            {
                return m_enhanceBtn.transform.position;
            }

            public RectTransform GetEnhanceBtnRectTrans()
            {
                return m_enhanceBtn.transform.GetComponent<RectTransform>();
            }
            public Vector3 GetBuyBtnPos()
            {
                return m_buyBtn.transform.position;
            }

            //打开出售筒
            public void OpenSaleBtn(bool showSmallBubble)
            {
                m_saleBtnOpen.gameObject.SetActive(true);
                m_saleBtnClose.gameObject.SetActive(false);
                if (showSmallBubble)
                {
                    m_saleBubble.gameObject.SetActive(true);
                }
                else
                {
                    m_saleBubble.gameObject.SetActive(false);
                }
                m_bIsSaleBtnOpen = true;
                m_fLastSaleBtnChangTime = Time.realtimeSinceStartup;
            }

            //关闭出售筒
            private void CloseSaleBtn()
            {
                m_saleBtnOpen.gameObject.SetActive(false);
                m_saleBtnClose.gameObject.SetActive(true);
                m_saleBubble.gameObject.SetActive(false);
                m_bIsSaleBtnOpen = false;
                m_fLastSaleBtnChangTime = Time.realtimeSinceStartup;
            }

            /// <summary>
            /// Polled from UpdatePerFiveFrame. Time.realtimeSinceStartup ignores time scale, so the
            /// bin keeps cycling: closed 5 s, then open with bubble for 5 s, then closed again.
            /// </summary>
            public void SaleBtnUpdate()
            {
                float time = Time.realtimeSinceStartup - m_fLastSaleBtnChangTime;
                if (m_bIsSaleBtnOpen)
                {
                    if (time > m_fSaleBtnCloseInterval)
                    {
                        CloseSaleBtn();
                    }
                }
                else
                {
                    if (time > m_fSaleBtnOpenInterval)
                    {
                        OpenSaleBtn(true);
                    }
                }
            }

            private Transform m_trans;

            private MainPanel m_mainPanel;

            private Button m_catBtn;
            private List<Transform> m_catImageList = new List<Transform>();
            private Text m_earnNum;
            private Text m_earnNumTxt;
            private Transform m_goldFullAni;
            private Transform m_goldNotFullAni;
            private Transform m_multiEarnEff;

            private Button m_buyBtn;
            private Text m_buyLevelTxt;
            private Text m_buyMoneyTxt;
            /// <summary>
            /// Price stored by the last RefreshBuyButton. Until then it is zero.
            /// </summary>
            private BigValue m_lBuyMoney = BigValue.s_zero;
            private Button m_enhanceBtn;
            private Image m_enhanceBtnImg;
            private GameObject m_enhanceEffect;
            private EnhanceBtnFunc m_eEnhanceBtnFunc;

            private Vector3 m_flyTextPos = Vector3.zero;

            /// <summary>
            /// -1 means no state shown yet, so the first SetCatCoin always updates the images.
            /// </summary>
            private int m_iCatCoinNum = -1;
            /// <summary>
            /// Default until RefreshCat picks a function.
            /// </summary>
            private CatBtnFunc m_eCatBtnFunc = CatBtnFunc.openCollection;

            private Button m_rubbishBinBtn;
            private GameObject m_saleBtnOpen;
            private GameObject m_saleBtnClose;
            private GameObject m_saleBubble;
            private float m_fLastSaleBtnChangTime;
            private bool m_bIsSaleBtnOpen;
        }

        /// <summary>
        /// What the cat button does on click: collect earnings, show the earn popup, or open the
        /// collection panel.
        /// </summary>
        public enum CatBtnFunc
        {
            CollectEarn,
            WatchAD,
            openCollection
        }

        /// <summary>
        /// Puts the panel on the background layer as the Main panel. The meaning of the true flag
        /// and of BannerAttr.Need is set by PanelBase.Init.
        /// </summary>
        public MainPanel()
        {
            Init(PanelLayer.Background, PanelType.Main, true, BannerAttr.Need);
        }

        /// <summary>
        /// Basic guide steps. StartGame fills power to max, sets money to 500 and highlights the
        /// start button. Drag, BuyClaw and MoveClaw place the guide highlight and text. Finished
        /// closes the guide panel, ends guide mode and stops listening.
        /// </summary>
        void IGuideNotify<BasicGuideStep>.NotifyStep(BasicGuideStep cur)
        {
            switch (cur)
            {
                case BasicGuideStep.StartGame:
                    Singleton<DataManager>.Instance.SetValue(ValueType.Power, CommonValues.m_iPowerRecoverMax);
                    Singleton<DataManager>.Instance.SetBigValue(BigValueType.Money, 500);
                    GlobalGuidePanel haNewbie = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    // Converts the button's world position to screen pixels. The guide takes the
                    // rectangle as (x, y, width, height) packed into a Vector4.
                    Vector2 pos = Camera.main.WorldToScreenPoint(m_startBtn.transform.position);
                    RectTransform rectTF = m_startBtn.transform.GetComponent<RectTransform>();
                    haNewbie.SetGuideInfo(new Vector4(pos.x, pos.y, rectTF.rect.width, rectTF.rect.height), GlobalGuidePanel.FingerType.None, true);
                    break;
                case BasicGuideStep.Drag:
                    MonoSingleton<GameFrameWork>.Instance.StartGuide();
                    GlobalGuidePanel haNewbie1 = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    Vector2 screenSize = CommonMethod.GetScreenSize();
                    // The drag area is a fixed 500×250 box centred 200 pixels above the screen
                    // centre.
                    haNewbie1.SetGuideInfo(new Vector4(screenSize.x / 2f, screenSize.y / 2f + 200, 500, 250), GlobalGuidePanel.FingerType.HorizontalSlide, false);
                    haNewbie1.SetTextInfo(GlobalGuidePanel.TxtBGShape.Fish, "按住屏幕，勾爪会聚集到手指所在位置", -1);
                    break;
                case BasicGuideStep.BuyClaw:
                    GlobalGuidePanel haNewbie2 = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    Vector2 pos2 = Camera.main.WorldToScreenPoint(m_mainBtn.GetBuyBtnPos());
                    haNewbie2.SetGuideInfo(new Vector4(pos2.x, pos2.y, 180, 180), GlobalGuidePanel.FingerType.Click, true);
                    haNewbie2.SetTextInfo(GlobalGuidePanel.TxtBGShape.Fish, "点击按钮，消耗金币，抽取对应等级的勾爪", -1);
                    break;
                case BasicGuideStep.MoveClaw:
                    GlobalGuidePanel haNewbie3 = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    Vector2 pos3 = MonoSingleton<GameFrameWork>.Instance.GetComposeScreenPos();
                    haNewbie3.SetGuideInfo(new Vector4(pos3.x, pos3.y, 180, 180), GlobalGuidePanel.FingerType.VerticalSlide, false);
                    haNewbie3.SetTextInfo(GlobalGuidePanel.TxtBGShape.Fish, "当前娃娃机只能出战5个勾爪，可以通过合成提升勾爪的威力", -1);
                    break;
                case BasicGuideStep.Finished:
                    Singleton<UIControlManager>.Instance.RollBack(PanelType.GlobalGuide);
                    MonoSingleton<GameFrameWork>.Instance.EndGuide(); //娃娃机游戏新手引导结束
                    Singleton<PlayerGuide>.Instance.Deregist<BasicGuideStep>(this);
                    break;
            }
        }

        /// <summary>
        /// Rare doll guide. It shows the text, pauses the game and unpauses after a 2000 timer,
        /// replacing any other pending guide timer. Finished cancels that timer, closes the guide
        /// panel and deregisters.
        /// </summary>
        void IGuideNotify<RareDollGuideStep>.NotifyStep(RareDollGuideStep cur)
        {
            switch (cur)
            {
                case RareDollGuideStep.CatchRareDoll:
                    GlobalGuidePanel haNewbie = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    haNewbie.SetGuideInfo(Vector4.zero, GlobalGuidePanel.FingerType.None, false);
                    haNewbie.SetTextInfo(GlobalGuidePanel.TxtBGShape.Fish, "稀有娃娃出现后在数秒会退化为普通娃娃，需要在此前尽快抓到", 6);
                    MonoSingleton<GameFrameWork>.Instance.SetGamePause(true);
                    InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iGuideTimerID);
                    m_iGuideTimerID = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 2000, (int seq) =>
                    {
                        MonoSingleton<GameFrameWork>.Instance.SetGamePause(false);
                        m_iGuideTimerID = 0;
                    }, this);
                    break;
                case RareDollGuideStep.Finished:
                    InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iGuideTimerID);
                    Singleton<UIControlManager>.Instance.RollBack(PanelType.GlobalGuide);
                    Singleton<PlayerGuide>.Instance.Deregist<RareDollGuideStep>(this);
                    break;
            }
        }

        /// <summary>
        /// Highlights the menu button. The rect size is multiplied by localScale so the highlight
        /// matches a scaled button. Finished only deregisters, because the menu click itself
        /// advances the guide.
        /// </summary>
        void IGuideNotify<UpgradeMachineGuideStep>.NotifyStep(UpgradeMachineGuideStep cur)
        {
            switch (cur)
            {
                case UpgradeMachineGuideStep.OpenMenu:
                    GlobalGuidePanel haNewbie = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    RectTransform rectTF = m_menuBtn.transform.GetComponent<RectTransform>();
                    Vector2 pos = Camera.main.WorldToScreenPoint(m_menuBtn.transform.position);
                    haNewbie.SetGuideInfo(new Vector4(pos.x, pos.y, rectTF.rect.width * rectTF.transform.localScale.x, rectTF.rect.height * rectTF.transform.localScale.y), GlobalGuidePanel.FingerType.Click, true);
                    haNewbie.SetTextInfo(GlobalGuidePanel.TxtBGShape.Fish, "娃娃机可以升级了，更高收益、更多爪子、新的娃娃在等你！", -1);
                    break;
                case UpgradeMachineGuideStep.Finished:
                    Singleton<PlayerGuide>.Instance.Deregist<UpgradeMachineGuideStep>(this);
                    break;
            }
        }

        /// <summary>
        /// Upgrade claw guide. CatchChip shows a tip and pauses for a 1500 timer. ClickEnhancBtn
        /// pauses, forces the enhance button active and highlights it. Finished closes the guide
        /// panel, unpauses and deregisters.
        /// </summary>
        void IGuideNotify<UpgradeClawGuideStep>.NotifyStep(UpgradeClawGuideStep cur)
        {
            switch (cur)
            {
                case UpgradeClawGuideStep.CatchChip:
                    GlobalGuidePanel haNewbie = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    haNewbie.SetGuideInfo(Vector4.zero, GlobalGuidePanel.FingerType.None, false);
                    haNewbie.SetTextInfo(GlobalGuidePanel.TxtBGShape.Fish, "单局内有概率获得勾爪拼图，用于强化勾爪", -1);
                    MonoSingleton<GameFrameWork>.Instance.SetGamePause(true);
                    InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iGuideTimerID);
                    m_iGuideTimerID = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 1500, (int seq) =>
                    {
                        MonoSingleton<GameFrameWork>.Instance.SetGamePause(false);
                        m_iGuideTimerID = 0;
                    }, this);
                    break;
                case UpgradeClawGuideStep.ClickEnhancBtn:
                    MonoSingleton<GameFrameWork>.Instance.SetGamePause(true);
                    SetEnhanceBtn(true);

                    GlobalGuidePanel haNewbie1 = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    Vector2 pos = Camera.main.WorldToScreenPoint(m_mainBtn.GetEnhanceBtnPos());
                    RectTransform rectTF = m_mainBtn.GetEnhanceBtnRectTrans();
                    haNewbie1.SetGuideInfo(new Vector4(pos.x, pos.y, rectTF.rect.width * rectTF.transform.localScale.x, rectTF.rect.height * rectTF.transform.localScale.y), GlobalGuidePanel.FingerType.Click, true);
                    break;
                case UpgradeClawGuideStep.Finished:
                    Singleton<UIControlManager>.Instance.RollBack(PanelType.GlobalGuide);
                    MonoSingleton<GameFrameWork>.Instance.SetGamePause(false);
                    Singleton<PlayerGuide>.Instance.Deregist<UpgradeClawGuideStep>(this);
                    break;
            }
        }

        /// <summary>
        /// Egg guide. ClickEgg pauses and highlights the EggPos child with its scaled rect.
        /// Finished shows a closing tip; after a 3000 timer it hides the text, unpauses and closes
        /// the guide panel.
        /// </summary>
        void IGuideNotify<EggGuideStep>.NotifyStep(EggGuideStep cur)
        {
            switch (cur)
            {
                case EggGuideStep.CatchEgg:
                    // When the player already holds an egg, the same CatchEgg step is sent to
                    // PlayerGuide again.
                    if (Singleton<DataManager>.Instance.Get(ValueType.HasEgg) == 1)
                    {
                        Singleton<PlayerGuide>.Instance.Step(GuideType.EggGuide, EggGuideStep.CatchEgg);
                    }
                    break;
                case EggGuideStep.ClickEgg:
                    MonoSingleton<GameFrameWork>.Instance.SetGamePause(true);
                    GlobalGuidePanel haNewbie = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    Transform eggPos = transform.Find("EggPos");
                    RectTransform rectTF = eggPos.GetComponent<RectTransform>();
                    Vector2 pos = Camera.main.WorldToScreenPoint(eggPos.position);
                    float rectWmulScale = rectTF.rect.width * eggPos.localScale.x;
                    float rectHmulScale = rectTF.rect.height * eggPos.localScale.y;
                    haNewbie.SetGuideInfo(new Vector4(pos.x, pos.y, rectWmulScale, rectHmulScale), GlobalGuidePanel.FingerType.Click, true);
                    break;
                case EggGuideStep.Finished:
                    var pan = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    pan.SetGuideInfo(Vector4.zero, GlobalGuidePanel.FingerType.None, false);
                    pan.SetTextInfo(GlobalGuidePanel.TxtBGShape.Fish, "彩蛋内有很多宝藏，但需要一定时间去孵化！", 4);
                    // This timer's id is not kept, so OnPanelHide does not remove it.
                    // Deregistration below happens at once, before the timer fires.
                    InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 3000, seq =>
                    {
                        pan.HideTextInfo();
                        MonoSingleton<GameFrameWork>.Instance.SetGamePause(false);
                        Singleton<UIControlManager>.Instance.RollBack(PanelType.GlobalGuide);
                    }, this);
                    Singleton<PlayerGuide>.Instance.Deregist<EggGuideStep>(this);
                    break;
            }
        }

        /// <summary>
        /// Each guide starts only at one exact level and only if not yet finished: Basic 1,
        /// RareDoll 2, UpgradeClaw 3, Egg 4, UpgradeMachine 6. Regist comes before BeginGuide, so
        /// this panel is a listener by the time the guide begins.
        /// </summary>
        private void CheckGuideRegist(GuideType type)
        {
            switch (type)
            {
                case GuideType.BasicGuide:
                    int curLevel0 = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
                    if (curLevel0 == 1 && !Singleton<PlayerGuide>.Instance.CheckGuideFinish(GuideType.BasicGuide))
                    {
                        Singleton<PlayerGuide>.Instance.CheckGuide();
                        Singleton<PlayerGuide>.Instance.Regist<BasicGuideStep>(this);
                        Singleton<PlayerGuide>.Instance.BeginGuide(GuideType.BasicGuide);
                    }
                    break;
                case GuideType.RareDollGuide:
                    int curLevel1 = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
                    if (curLevel1 == 2 && !Singleton<PlayerGuide>.Instance.CheckGuideFinish(GuideType.RareDollGuide))
                    {
                        Singleton<PlayerGuide>.Instance.CheckGuide();
                        Singleton<PlayerGuide>.Instance.Regist<RareDollGuideStep>(this);
                        Singleton<PlayerGuide>.Instance.BeginGuide(GuideType.RareDollGuide);
                    }
                    break;
                case GuideType.UpgradeClawGuide:
                    int curLevel2 = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
                    if (curLevel2 == 3 && !Singleton<PlayerGuide>.Instance.CheckGuideFinish(GuideType.UpgradeClawGuide))
                    {
                        Singleton<PlayerGuide>.Instance.CheckGuide();
                        Singleton<PlayerGuide>.Instance.Regist<UpgradeClawGuideStep>(this);
                        Singleton<PlayerGuide>.Instance.BeginGuide(GuideType.UpgradeClawGuide);
                    }
                    break;
                case GuideType.UpgradeMachineGuide:
                    int curLevel3 = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
                    if (curLevel3 == 6 && !Singleton<PlayerGuide>.Instance.CheckGuideFinish(GuideType.UpgradeMachineGuide))
                    {
                        Singleton<PlayerGuide>.Instance.CheckGuide();
                        Singleton<PlayerGuide>.Instance.Regist<UpgradeMachineGuideStep>(this);
                        Singleton<PlayerGuide>.Instance.BeginGuide(GuideType.UpgradeMachineGuide);
                    }
                    break;
                case GuideType.EggGuide:
                    int curLevel4 = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
                    if (curLevel4 == 4 && !Singleton<PlayerGuide>.Instance.CheckGuideFinish(GuideType.EggGuide))
                    {
                        Singleton<PlayerGuide>.Instance.CheckGuide();
                        Singleton<PlayerGuide>.Instance.Regist<EggGuideStep>(this);
                        Singleton<PlayerGuide>.Instance.BeginGuide(GuideType.EggGuide);
                    }
                    break;
            }
        }

        /// <summary>
        /// The enhance button is locked only while the upgrade-claw guide is in progress and
        /// unfinished. The guide's ClickEnhancBtn step unlocks it.
        /// </summary>
        private void CheckEnhanceBtn()
        {
            if (Singleton<PlayerGuide>.Instance.CheckProgress(GuideType.UpgradeClawGuide) && !Singleton<PlayerGuide>.Instance.CheckGuideFinish(GuideType.UpgradeClawGuide))
            {
                SetEnhanceBtn(false);
            }
            else
            {
                SetEnhanceBtn(true);
            }
        }

        private void SetEnhanceBtn(bool active)
        {
            m_mainBtn.SetEnhanceBtn(active);
        }

        /// <summary>
        /// At level 5, before the upgrade-machine guide is done, this shows the crown tip. It
        /// pauses and returns true, so StartGame's timer does not start the round itself. After
        /// 2000 the game unpauses and starts; after 5000 the tip hides and the guide panel closes.
        /// </summary>
        private bool BossGuideCheck()
        {
            int curLevel = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
            if (curLevel == 5 && !Singleton<PlayerGuide>.Instance.CheckGuideFinish(GuideType.UpgradeMachineGuide))
            {
                MonoSingleton<GameFrameWork>.Instance.SetGamePause(true);
                InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iGuideTimerID);
                var pan = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                pan.SetGuideInfo(Vector4.zero, GlobalGuidePanel.FingerType.None, false);
                m_iGuideTimerID = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 2000, (int seq) =>
                {
                    m_iGuideTimerID = 0;
                    MonoSingleton<GameFrameWork>.Instance.SetGamePause(false);
                    MonoSingleton<GameFrameWork>.Instance.StartGame();
                }, this);
                pan.SetTextInfo(GlobalGuidePanel.TxtBGShape.Fish, "首次通过皇冠关卡，会获得可用于升级娃娃机的皇冠", 6);
                InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 5000, (int seq) =>
                {
                    pan.HideTextInfo();
                    Singleton<UIControlManager>.Instance.RollBack(PanelType.GlobalGuide);
                }, this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters here. m_iTimeIntervalBaseMinutes, the cleared queue and m_mainBtnRoot must
        /// be set before ChangeBtnSkin, because it builds the MainBtn and calls RefreshCat.
        /// RefreshCatEarn and CheckEnhanceBtn need m_mainBtn, and RefreshEgg needs m_bonusEgg.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // With s_iMaxEarnHours of 8, for example, this gives 480 minutes and a bucket width of
            // 96.
            m_iMaxEarnMinutes = (ulong)(60 * CommonValues.s_iMaxEarnHours);
            m_iTimeIntervalBaseMinutes = (int)m_iMaxEarnMinutes / 5;
            m_iCurrentMahcineID = 0;
            m_IDQueue.Clear();
            int machineKey = (int)Singleton<DataManager>.Instance.Get(ValueType.CurMachineKey);
            // Resolves the saved machine key to a machine ID through MachineDic. A key not in the
            // dictionary throws.
            int currentMachineID = Singleton<JsonConfigManager>.Instance.MachineDic[machineKey].MachineID;
            m_mainBtnRoot = transform.Find("MainBtnRoot");
            ChangeBtnSkin(currentMachineID);
            m_reducePowerFlyTxtPos = transform.Find("ReducePowerFlyTxtPos").position;

            m_menuBtn = transform.Find("MenuBtn").GetComponent<Button>();
            m_menuBtn.onClick.RemoveAllListeners();
            // The menu click also advances the upgrade-machine guide's OpenMenu step.
            m_menuBtn.onClick.AddListener(() =>
            {
                Singleton<UIControlManager>.Instance.JumpToPanel<MenuPanel>(PanelType.Menu);
                MonoSingleton<SyviBex.AudioManager>.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
                Singleton<PlayerGuide>.Instance.Step(GuideType.UpgradeMachineGuide, UpgradeMachineGuideStep.OpenMenu);
            });
            m_menuRedPoint = m_menuBtn.transform.Find("RedPoint");
            m_menuRedPointCount = m_menuBtn.transform.Find("RedPoint/Text").GetComponent<Text>();

            m_startBtn = transform.Find("StartBtn").GetComponent<Button>();
            m_startBtn.gameObject.SetActive(true);
            m_startBtn.onClick.AddListener(() =>
            {
                StartGame();
            });

            m_adsRareTrans = transform.Find("RareVideo");
            m_adsRareText = m_adsRareTrans.Find("Desc").GetComponent<RectTransform>();
            m_adsRareBtn = m_adsRareTrans.Find("Button").GetComponent<Button>();
            // Plays the rare-doll ad. Only in its completion callback is AdsRareNum set to 1, and
            // the widget then switches to its claimed layout.
            m_adsRareBtn.onClick.AddListener(() =>
            {
                CommonMethod.ShowAds(VideoAdsType.RareDoll, () =>
                {
                    MonoSingleton<DollManager>.Instance.AdsRareNum = 1;
                    RefreshAdsGetRare();
                });
            });

            m_startEff = transform.Find("StartEffect");
            m_startEff.gameObject.SetActive(false);

            //Level
            m_preLevelObj = transform.Find("Level/PreLevel").gameObject;
            m_preLevelTxt = transform.Find("Level/PreLevel/Text").GetComponent<Text>();
            m_currentLevelObj = transform.Find("Level/CurrentLevel").gameObject;
            m_currentLevelTxt = transform.Find("Level/CurrentLevel/Text").GetComponent<Text>();
            m_nextLevelObj = transform.Find("Level/NextLevel").gameObject;
            m_nextLevelTxt = transform.Find("Level/NextLevel/Text").GetComponent<Text>();

            m_preLevelBossTrans = transform.Find("Level/PreLevel/Boss");
            m_preLevelBossTrans.gameObject.SetActive(false);
            m_currentLevelBossTrans = transform.Find("Level/CurrentLevel/Boss");
            m_currentLevelBossTrans.gameObject.SetActive(false);
            m_nextLevelBossTrans = transform.Find("Level/NextLevel/Boss");
            m_nextLevelBossTrans.gameObject.SetActive(false);

            // Pointer down and drag pass the touch's screen position to DollManager; pointer up
            // ends the drag.
            GameObject touch = transform.Find("TouchControl").gameObject;
            EventTriggerListener.Get(touch).onPointDown = OnImagePointDown;
            EventTriggerListener.Get(touch).onDrag = OnImageDrag;
            EventTriggerListener.Get(touch).onPointUp = OnImagePointUp;

            // Cancels a leftover cat gold animation timer. The call below then redraws the cat
            // without playing it.
            InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iPlayAniTimeID);
            RefreshCatEarn(false, 0);

            //curren level
            m_currentLevelTrans = transform.Find("CurrentLevel");
            m_currentLevelTransTxt = m_currentLevelTrans.Find("LevelNum").GetComponent<Text>();
            m_currentDollsProgress = m_currentLevelTrans.Find("ProgressBG/Image").GetComponent<Image>();
            m_currentLevelIsBoss = m_currentLevelTrans.Find("boss");
            m_currentDollsNumTxt = m_currentLevelTrans.Find("dollNumTxt").GetComponent<Text>();

            //popup tips
            m_dictPopUpTips[PopUpTipsType.GetClawChip] = new PopUpTipsItem(transform.Find("TipsList/GetClawChip"), PopUpTipsType.GetClawChip);
            m_dictPopUpTips[PopUpTipsType.FreeLottery] = new PopUpTipsItem(transform.Find("TipsList/FreeLottery"), PopUpTipsType.FreeLottery);
            m_dictPopUpTips[PopUpTipsType.MissionReward] = new PopUpTipsItem(transform.Find("TipsList/MissionReward"), PopUpTipsType.MissionReward);

            //fly tips
            m_flyLevelTrans = transform.Find("FlyLevel");
            m_flyLevelTrans.gameObject.SetActive(false);
            // Start and end of the fly-in, read from the editor layout in local space.
            m_flyLevelOriginPos = m_flyLevelTrans.localPosition;
            m_flyLevelTargetPos = transform.Find("FlyLevelTargetPos").localPosition;
            m_flyLevelBossTrans = transform.Find("FlyLevel/Boss");
            m_flyLevelTxt = transform.Find("FlyLevel/Text").GetComponent<Text>();

            m_adsTipsTran = transform.Find("AdsTryClaw");

            CheckEnhanceBtn();

            m_bonusEgg = new BonusEgg(transform.Find("TipsList/EggBtn"));
            // Forced hidden first, so RefreshEgg below sees a real change whenever the player has
            // an egg and shows it.
            m_bonusEgg.SetVisible(false);
            RefreshEgg();

            m_iFrameCount = 0;
            m_bNeedCheckDoubleEarn = true;
        }

        /// <summary>
        /// Pairs with OnPanelHide: registers for tip and time callbacks. It then checks all five
        /// guides against the current level and syncs the menu red dot.
        /// </summary>
        public override void OnPanelShow()
        {
            base.OnPanelShow();
            Singleton<TipsManager>.Instance.Regist(this);
            Singleton<TimeDataManager>.Instance.Regist(this);

            CheckGuideRegist(GuideType.BasicGuide);
            CheckGuideRegist(GuideType.RareDollGuide);
            CheckGuideRegist(GuideType.UpgradeClawGuide);
            CheckGuideRegist(GuideType.UpgradeMachineGuide);
            CheckGuideRegist(GuideType.EggGuide);

            InitRedPoint();
        }

        /// <summary>
        /// Drops the stored start-effect and guide timers and deregisters from the two managers
        /// that OnPanelShow registered with.
        /// </summary>
        public override void OnPanelHide()
        {
            base.OnPanelHide();

            InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iStartEffTimerID);
            InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iGuideTimerID);
            Singleton<TipsManager>.Instance.Deregist(this);
            Singleton<TimeDataManager>.Instance.Deregist(this);
        }

        /// <summary>
        /// Needs at least m_iPowerCosume power. It hides the start button and both ad widgets,
        /// shows the start effect and flies "-cost" text. After a 1000 timer on GameTimerManager it
        /// hides the effect and starts the game, unless BossGuideCheck takes over the start.
        /// Otherwise it opens the resource purchase panel.
        /// </summary>
        private void StartGame()
        {
            int power = (int)Singleton<DataManager>.Instance.Get(ValueType.Power);
            if (power >= CommonValues.m_iPowerCosume)     //检测体力是否满足开局
            {
                m_startBtn.gameObject.SetActive(false);
                m_startEff.gameObject.SetActive(true);
                m_adsTipsTran.gameObject.SetActive(false);
                m_adsRareTrans.gameObject.SetActive(false);
                MonoSingleton<SyviBex.AudioManager>.Instance.PlaySound(SyviBex.SoundType.Sound_DropCoin);

                InnerTimerHelper.RemoveTimer(Singleton<GameTimerManager>.Instance, ref m_iStartEffTimerID);
                MonoSingleton<GameFrameWork>.Instance.CreateUIFlyText("-" + CommonValues.m_iPowerCosume.ToString(), m_reducePowerFlyTxtPos, MoneyType.Power);
                m_iStartEffTimerID = InnerTimerHelper.AddTimer(Singleton<GameTimerManager>.Instance, 1000, (int seq) =>
                {
                    m_startEff.gameObject.SetActive(false);
                    if (!BossGuideCheck())
                    {
                        MonoSingleton<GameFrameWork>.Instance.StartGame();
                    }
                }, this);
            }
            else
            {
                // 体力不足,跳转体力购买界面
                MonoSingleton<SyviBex.AudioManager>.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
                Singleton<UIControlManager>.Instance.JumpToPanel<BuyResourcePanel>(PanelType.BuyResource);
            }
        }

        public void OnImagePointDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            MonoSingleton<DollManager>.Instance.ImageOnDrag(eventData.position);
        }

        public void OnImageDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            MonoSingleton<DollManager>.Instance.ImageOnDrag(eventData.position);

            // Only during the unfinished basic guide does dragging set the flag. Update then
            // counts time toward the Drag step.
            if (Singleton<PlayerGuide>.Instance.CheckProgress(GuideType.BasicGuide) && !Singleton<PlayerGuide>.Instance.CheckGuideFinish(GuideType.BasicGuide))
            {
                m_bDragged = true;
            }
        }

        /// <summary>
        /// Resets the drag counter on release but leaves m_bDragged set. Update's one-second count
        /// starts over from the last release.
        /// </summary>
        public void OnImagePointUp(UnityEngine.EventSystems.PointerEventData eventData)
        {
            MonoSingleton<DollManager>.Instance.ImageOnDragEnd();
            m_fDragTime = 0.0f;
        }

        /// <summary>
        /// Daily reset: redraws both ad widgets, since their availability can change each day.
        /// </summary>
        void IDailyRefresh.OnDailyRefresh()
        {
            RefreshAdsClawTips();
            RefreshAdsGetRare();
        }

        public void RefreshAdsClawTips()
        {
            bool active = Singleton<EnhanceManager>.Instance.IsTryClawAdsActive();
            m_adsTipsTran.gameObject.SetActive(active);
        }

        /// <summary>
        /// Three layouts. Offer: the ad is ready, none claimed, no round playing and the config has
        /// rare dolls; the button shows and the text shifts 160 left. Claimed: AdsRareNum is
        /// non-zero and no round is playing; the text is centred with no button. Anything else
        /// hides the widget.
        /// </summary>
        public void RefreshAdsGetRare()
        {
            bool adsRareReady = MonoSingleton<GameFrameWork>.Instance.CheckAdsRareProgress();
            if (adsRareReady && MonoSingleton<DollManager>.Instance.AdsRareNum == 0 && !MonoSingleton<GameFrameWork>.Instance.IsPlaying() && Singleton<JsonConfigManager>.Instance.CheckRareDollNum() > 0)
            {
                m_adsRareTrans.gameObject.SetActive(true);
                m_adsRareText.anchoredPosition = new Vector2(-160, 0);
                m_adsRareBtn.gameObject.SetActive(true);
            }
            else if (MonoSingleton<DollManager>.Instance.AdsRareNum != 0 && !MonoSingleton<GameFrameWork>.Instance.IsPlaying())
            {
                m_adsRareTrans.gameObject.SetActive(true);
                m_adsRareBtn.gameObject.SetActive(false);
                m_adsRareText.anchoredPosition = Vector2.zero;
            }
            else
            {
                m_adsRareTrans.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Redraws the previous/current/next level strip with boss icons from levelItem.isboss. A
        /// level of 0 is bumped to 1 in data first. At level 1 the previous slot is hidden.
        /// </summary>
        public void ShowLevel()
        {
            RefreshAdsClawTips();
            RefreshAdsGetRare();

            int level = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
            if (level == 0)  //第一次登陆AI会传来0,需要转变为1
            {
                Singleton<DataManager>.Instance.AddValue(ValueType.Level, 1);
                level = 1;
            }
            m_iCurrentLevel = level;

            if (level - 1 == 0)
            {
                m_preLevelObj.gameObject.SetActive(false);
                m_currentLevelObj.gameObject.SetActive(true);
                m_nextLevelObj.gameObject.SetActive(true);
            }
            else
            {
                m_preLevelObj.gameObject.SetActive(true);
                m_currentLevelObj.gameObject.SetActive(true);
                m_nextLevelObj.gameObject.SetActive(true);

                uint pre = (uint)(level - 1); // preLevel
                m_preLevelTxt.text = pre.ToString();
                if (ConfigFinder<levelItem>.Find(pre).isboss == 1)
                {
                    m_preLevelBossTrans.gameObject.SetActive(true);
                }
                else
                {
                    m_preLevelBossTrans.gameObject.SetActive(false);
                }
            }

            if (ConfigFinder<levelItem>.Find((uint)(level)).isboss == 1)
            {
                m_currentLevelBossTrans.gameObject.SetActive(true);
            }
            else
            {
                m_currentLevelBossTrans.gameObject.SetActive(false);
            }

            uint next = (uint)(level + 1); // nextLevel
            // The next level is always looked up, so the config needs an entry for level + 1.
            if (ConfigFinder<levelItem>.Find(next).isboss == 1)
            {
                m_nextLevelBossTrans.gameObject.SetActive(true);
            }
            else
            {
                m_nextLevelBossTrans.gameObject.SetActive(false);
            }

            // Runs even at level 1, where the previous slot is hidden and gets "0".
            m_preLevelTxt.text = (level - 1).ToString();
            m_currentLevelTxt.text = level.ToString();
            m_nextLevelTxt.text = (level + 1).ToString();
        }

        public void HideLevel()
        {
            m_preLevelObj.gameObject.SetActive(false);
            m_currentLevelObj.gameObject.SetActive(false);
            m_nextLevelObj.gameObject.SetActive(false);
        }

        /// <summary>
        /// A boss level first opens the warning panel with argument 1. The level badge is then
        /// reset to its origin at full scale and flies for 0.5 s, animated in Update.
        /// </summary>
        public void ShowCurrentLevel()
        {
            if (ConfigFinder<levelItem>.Find((uint)m_iCurrentLevel).isboss == 1)
            {
                Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Warning, 1);
            }

            m_flyLevelTrans.gameObject.SetActive(true);
            m_flyLevelTrans.localPosition = m_flyLevelOriginPos;
            m_flyLevelTrans.localScale = Vector3.one;
            m_flyLevelTxt.text = m_currentLevelTxt.text;
            m_flyLevelBossTrans.gameObject.SetActive(ConfigFinder<levelItem>.Find((uint)m_iCurrentLevel).isboss == 1);
            m_fFlyTime = 0.5f;
            m_bIsFlying = true;
        }

        /// <summary>
        /// End of the fly-in: the badge hides and the in-round HUD shows. The doll counter resets
        /// to the level total and the bar to 100%.
        /// </summary>
        private void OnLevelStopFly()
        {
            m_flyLevelTrans.gameObject.SetActive(false);
            m_currentLevelTrans.gameObject.SetActive(true);
            m_currentLevelTransTxt.text = m_iCurrentLevel.ToString();

            m_iCurrentLevelTotalDollsNum = MonoSingleton<DollManager>.Instance.GetCurrentLevelTotalDollsNum();
            m_iCurrentLevelDollsNum = m_iCurrentLevelTotalDollsNum;

            m_currentDollsProgress.fillAmount = 1;
            m_currentDollsNumTxt.text = "100%";

            if (ConfigFinder<levelItem>.Find((uint)m_iCurrentLevel).isboss == 1)
            {
                m_currentLevelIsBoss.gameObject.SetActive(true);
            }
            else
            {
                m_currentLevelIsBoss.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// One caught doll lowers the remaining count. For example, 15 of 20 left gives 0.75, a 75%
        /// bar and "75%". It relies on OnLevelStopFly having set a non-zero total.
        /// </summary>
        public void OnDollCatched()
        {
            m_iCurrentLevelDollsNum--;
            float percent = m_iCurrentLevelDollsNum * 1.0f / m_iCurrentLevelTotalDollsNum;
            m_currentDollsProgress.fillAmount = percent;
            m_currentDollsNumTxt.text = (int)(percent * 100) + "%";
        }

        public void HideCurrentLevel()
        {
            m_currentLevelTrans.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called after a round ends. It redraws the level strip, hides the round HUD and restores
        /// the start button. Every guide except Basic is checked again, because the level may have
        /// changed.
        /// </summary>
        public void SettleEnd()
        {
            ShowLevel();
            HideCurrentLevel();
            m_startBtn.gameObject.SetActive(true);

            CheckGuideRegist(GuideType.RareDollGuide);
            CheckGuideRegist(GuideType.UpgradeClawGuide);
            CheckGuideRegist(GuideType.UpgradeMachineGuide);
            CheckGuideRegist(GuideType.EggGuide);
        }

        /// <summary>
        /// Shows the full or not-full gold animation for a 1000 timer. A new call cancels the
        /// pending hide, so rapid calls keep it showing.
        /// </summary>
        private void PlayCatAni(bool isFull)
        {
            InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iPlayAniTimeID);
            m_mainBtn.SetGoldAni(isFull, true);
            m_iPlayAniTimeID = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 1000, (int seq) =>
            {
                m_mainBtn.SetGoldAni(isFull, false);
                m_iPlayAniTimeID = 0;
            }, this);
        }

        /// <summary>
        /// 刷新猫猫信息
        /// </summary>
        /// <param name="isEarn">是否需要收益</param>
        /// <param name="updateInterval">与上一次刷新的间隔（单位:分）</param>
        public void RefreshCatEarn(bool isEarn, ulong updateInterval)
        {
            HDebug.Assert(updateInterval >= 0 && updateInterval <= m_iMaxEarnMinutes, "interval Error");
            bool isFull = RefreshCat();

            if (isEarn && updateInterval > 0 && Singleton<DataManager>.Instance.GetEarnPerMinute() > 0)
            {
                PlayCatAni(isFull);
            }
        }

        /// <summary>
        /// Number of cat-coin images per skin. RefreshCat's top state (6) lights all of them.
        /// </summary>
        private static int s_iCatStateNum = 6;
        private static int s_iOne = 1;

        /// <summary>
        /// Buckets the whole minutes since the last collection, using UTC, into coin states 0–6 and
        /// reports whether the top state is reached. With a width of 96: 0 min → 0, 50 → 1, 200 →
        /// 3, 480 or more → 6 and full.
        /// </summary>
        private bool RefreshCat()
        {
            bool isFull = false;
            System.TimeSpan timespan = CommonMethod.GetUtcNow() - Singleton<DataManager>.Instance.m_catEarnLastGetTime;

            uint totalMinutes = (uint)timespan.TotalMinutes;
            if (totalMinutes < s_iOne)
            {
                m_mainBtn.SetCatCoin(0);
                isFull = false;
            }
            else if (totalMinutes < m_iTimeIntervalBaseMinutes * 1)
            {
                m_mainBtn.SetCatCoin(1);
                isFull = false;
            }
            else if (totalMinutes < m_iTimeIntervalBaseMinutes * 2)
            {
                m_mainBtn.SetCatCoin(2);
                isFull = false;
            }
            else if (totalMinutes < m_iTimeIntervalBaseMinutes * 3)
            {
                m_mainBtn.SetCatCoin(3);
                isFull = false;
            }
            else if (totalMinutes < m_iTimeIntervalBaseMinutes * 4)
            {
                m_mainBtn.SetCatCoin(4);
                isFull = false;
            }
            else if (totalMinutes < m_iTimeIntervalBaseMinutes * 5)
            {
                m_mainBtn.SetCatCoin(5);
                isFull = false;
            }
            else if (totalMinutes >= m_iTimeIntervalBaseMinutes * 5)
            {
                m_mainBtn.SetCatCoin(6);
                isFull = true;
            }

            BigValue value = Singleton<DataManager>.Instance.Get(BigValueType.CatEarn);
            m_mainBtn.SetEarnNum(value.ToIntString());

            // Button function. No stored earnings opens the collection. Elapsed time at least
            // CommonValues.s_iDoubleEarnTime offers the ad popup. Otherwise earnings are collected
            // directly.
            if (value.m_innerValue <= BigValue.s_zero.m_innerValue)
            {
                m_mainBtn.SetCatBtnFunc(CatBtnFunc.openCollection);
            }
            else if (totalMinutes >= CommonValues.s_iDoubleEarnTime)
            {
                m_mainBtn.SetCatBtnFunc(CatBtnFunc.WatchAD);
            }
            else
            {
                m_mainBtn.SetCatBtnFunc(CatBtnFunc.CollectEarn);
            }

            return isFull;
        }


        public void ShowEarnPopUp()
        {
            Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.EarnPopUp);
        }

        /// <summary>
        /// Unity per-frame update. It calls the throttled checks and the egg every frame, then
        /// handles the drag-guide timer and the level fly-in.
        /// </summary>
        private void Update()
        {
            UpdatePerFiveFrame();
            m_bonusEgg.UpdateEgg();
            if (m_bDragged)
            {
                m_fDragTime += Time.deltaTime;
                if (m_fDragTime > 1f)
                {
                    Singleton<PlayerGuide>.Instance.Step(BasicGuideStep.Drag);
                    m_bDragged = false;
                }
            }

            if (m_bIsFlying)
            {
                if (m_fFlyTime > 0f)
                {
                    // t = 2 × m_fFlyTime goes from 1 to 0 over 0.5 s, so the scale shrinks from 1
                    // to 0.8 while the badge moves from origin to target. At 0.25 s left, t = 0.5:
                    // scale 0.9, halfway there.
                    float scale = Mathf.Lerp(0.8f, 1f, m_fFlyTime * 2.0f);
                    m_flyLevelTrans.localScale = new Vector3(scale, scale, scale);
                    m_flyLevelTrans.localPosition = Vector3.Lerp(m_flyLevelTargetPos, m_flyLevelOriginPos, m_fFlyTime * 2.0f);
                    m_fFlyTime -= Time.deltaTime;
                }
                else
                {
                    m_fFlyTime = -1f;
                    m_bIsFlying = false;
                    OnLevelStopFly();
                }
            }
        }

        /// <summary>
        /// Runs its body once more than five frames have passed since the last run, that is about
        /// every sixth frame.
        /// </summary>
        private void UpdatePerFiveFrame()
        {
            int curFrameCount = Time.frameCount;
            if (curFrameCount - m_iFrameCount > 5)
            {
                m_iFrameCount = curFrameCount;

                //检测回收出售筒的按钮
                if (m_mainBtn != null)
                {
                    m_mainBtn.SaleBtnUpdate();
                }

                //检测双倍收益按钮
                if (m_bNeedCheckDoubleEarn)
                {
                    bool isDoubleEarn = CommonMethod.DoubleEarnCheck();
                    m_mainBtn.SetMultiEarnEffActive(isDoubleEarn);

                    if (!isDoubleEarn)
                    {
                        m_bNeedCheckDoubleEarn = false;
                    }
                }
            }
        }

        #endregion

        #region Egg

        /// <summary>
        /// 刷新彩蛋
        /// </summary>
        public void RefreshEgg()
        {
            bool visible = Singleton<DataManager>.Instance.Get(ValueType.HasEgg) == 1;
            if (m_bonusEgg.GetVisible() != visible)
            {
                m_bonusEgg.SetVisible(visible);
            }
        }

        #endregion

        #region Main Button Skin

        /// <summary>
        /// 换皮
        /// </summary>
        /// <param name="machineID"></param>
        public void ChangeBtnSkin(int machineID)
        {
            if (m_iCurrentMahcineID != machineID)
            {
                if (!m_IDQueue.Contains(machineID))
                {
                    if (m_mainBtn != null)
                    {
                        m_mainBtn.Hide();
                    }

                    // Prefab path is Prefabs/MainBtn/MainBtn plus the skin name from
                    // MachineSkinDic. An unknown machine ID throws.
                    MachineSkinItem item = Singleton<JsonConfigManager>.Instance.MachineSkinDic[machineID];
                    GameObject obj = Resources.Load<GameObject>("Prefabs/MainBtn/MainBtn" + item.Skin);
                    m_dictMainBtn[machineID] = new MainBtn(obj, m_mainBtnRoot, this);
                    m_mainBtn = m_dictMainBtn[machineID];

                    m_IDQueue.Enqueue(machineID);
                    // Eviction takes the oldest created ID. Reusing a cached skin does not move it
                    // in the queue, and the ID just enqueued is never the one removed.
                    if (m_IDQueue.Count > 2)
                    {
                        int id = m_IDQueue.Dequeue();
                        MainBtn remove = m_dictMainBtn[id];
                        m_dictMainBtn[id] = null;
                        remove.Release();
                    }
                }
                else
                {
                    m_mainBtn.Hide();
                    m_mainBtn = m_dictMainBtn[machineID];
                    m_mainBtn.Show();
                }

                // The new button's stored fly-text position and cat state replace the old ones.
                m_flyTextPos = m_mainBtn.GetFlyTextPos();
                m_iCurrentMahcineID = machineID;
                RefreshCat();

                //refresh buy button
                int ml = Singleton<ItemsManager>.Instance.GetMaxLevel();
                // Same base level as BuyButtonClick: six below the highest owned level, minimum 1.
                // For example, max level 10 gives 4, and 7 or lower gives 1. The price scales with
                // this level through EnhancePow(2, buyLv), times 250.
                int buyLv = ml - 6 <= 0 ? 1 : ml - 6;
                BigValue createMoney = BigValue.EnhancePow(2, buyLv) * 250;
                RefreshBuyButton(buyLv, createMoney);
            }
        }

        public Vector3 GetFlyTextPos()
        {
            return m_flyTextPos;
        }

        #endregion

        #region Buy Button

        /// <summary>
        /// Passes through to the current skin. Callers use it to re-price the buy button without
        /// changing the machine.
        /// </summary>
        public void RefreshBuyButton(int buyLevel, BigValue buyMoney)
        {
            m_mainBtn.RefreshBuyButton(buyLevel, buyMoney);
        }

        #endregion

        #region Double Earn

        /// <summary>
        /// Turns double-earn polling back on in UpdatePerFiveFrame.
        /// </summary>
        public void StartMultiEarnCheck()
        {
            m_bNeedCheckDoubleEarn = true;
        }

        #endregion

        #region Sale

        /// <summary>
        /// Passes through to the current skin's sale bin, which then stays open for its close
        /// interval.
        /// </summary>
        public void OpenSaleBtn(bool showSmallBubble)
        {
            m_mainBtn.OpenSaleBtn(showSmallBubble);
        }

        #endregion

        #region Buff

        /// <summary>
        /// Buff slots stack down from y = -500 in steps of 135. The third buff (index 2) sits at
        /// -500 + 2 × -135 = -770.
        /// </summary>
        private float m_origineY = -500f;
        private float m_spaceY = -135f;
        private List<BuffUI> buffs = new List<BuffUI>();
        private List<BuffUI> endbuffs = new List<BuffUI>();
        private List<UIFlyBuff> UIFlyBuffList = new List<UIFlyBuff>();

        /// <summary>
        /// Adds a buff icon in the next free slot. It does not check for an existing buff of the
        /// same type; FindBuff returns the first match.
        /// </summary>
        public void AddBuff(BuffType type, float time)
        {
            GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/Item/BuffItem"));
            obj.transform.SetParent(transform);
            obj.transform.localScale = Vector3.one;
            buffs.Add(new BuffUI(obj, type, time, m_origineY + buffs.Count * m_spaceY));
        }

        /// <summary>
        /// Each buff below the removed one slides up one slot before the removal. Removing index 0
        /// of three sends index 1 to -500 and index 2 to -635.
        /// </summary>
        private void RemoveBuff(BuffUI buff)
        {
            int index = buffs.IndexOf(buff);
            for (int i = index + 1; i < buffs.Count; ++i)
            {
                buffs[i].SetTargetY(m_origineY + (i - 1) * m_spaceY);
            }
            buffs.Remove(buff);
            buff.Destroy();
        }

        /// <summary>
        /// time is the elapsed time supplied by the caller. Expired buffs are collected first and
        /// removed after the loop, so the list is not changed during the iteration.
        /// </summary>
        public void UpdateAllBuff(float time)
        {
            for (int i = 0; i < buffs.Count; ++i)
            {
                if (!buffs[i].Update(time))
                {
                    endbuffs.Add(buffs[i]);
                }
            }

            if (endbuffs.Count > 0)
            {
                foreach (BuffUI buff in endbuffs)
                {
                    RemoveBuff(buff);
                }
                endbuffs.Clear();
            }

            // Walks backwards because a fly buff that arrives removes itself from UIFlyBuffList
            // inside its Update.
            for (int i = UIFlyBuffList.Count - 1; i >= 0; --i)
            {
                UIFlyBuffList[i].Update(time);
            }
        }

        /// <summary>
        /// Restarts the countdown of an existing buff of this type. Nothing happens if none is
        /// shown.
        /// </summary>
        public void RefreshBuff(BuffType type, float time)
        {
            BuffUI buff = FindBuff(type);
            if (buff != null)
            {
                buff.RefreshTime(time);
            }
        }

        public void RemoveBuff(BuffType type)
        {
            BuffUI buff = FindBuff(type);
            if (buff != null)
            {
                RemoveBuff(buff);
            }
        }

        /// <summary>
        /// Destroys every buff and fly-buff object at once. Fly buffs removed here never call
        /// BuffManager.AddBuff or their action.
        /// </summary>
        public void RemoveAllBuff()
        {
            foreach (BuffUI buff in buffs)
            {
                buff.Destroy();
            }
            buffs.Clear();

            foreach (UIFlyBuff flyBuff in UIFlyBuffList)
            {
                flyBuff.Destroy();
            }
            UIFlyBuffList.Clear();
        }

        private BuffUI FindBuff(BuffType type)
        {
            foreach (BuffUI buff in buffs)
            {
                if (buff.GetBuffType() == type)
                {
                    return buff;
                }
            }
            return null;
        }

        /// <summary>
        /// Slot y where the next added buff would go. Fly buffs aim here when no buff of their type
        /// exists yet.
        /// </summary>
        private float GetNewBuffPos()
        {
            return m_origineY + buffs.Count * m_spaceY;
        }

        /// <summary>
        /// Starts an icon at pos that flies to its buff slot. On arrival it adds the buff through
        /// BuffManager, runs action if given and removes itself.
        /// </summary>
        public void AddUIFlyBuff(BuffType type, Vector2 pos, System.Action action)
        {
            GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/Item/BuffItem"));
            obj.transform.SetParent(transform);
            obj.transform.localScale = Vector3.one;
            UIFlyBuffList.Add(new UIFlyBuff(obj, type, pos, this, action));
        }

        private void RemoveUIFlyBuff(UIFlyBuff buff)
        {
            buff.Destroy();
            UIFlyBuffList.Remove(buff);
        }

        /// <summary>
        /// One icon in the buff column with a countdown ring, filled by remaining over total time,
        /// and a short slide when its slot changes.
        /// </summary>
        public class BuffUI
        {
            public BuffUI(GameObject obj, BuffType type, float time, float height)
            {
                m_obj = obj;
                m_type = type;
                m_trans = obj.GetComponent<RectTransform>();
                m_trans.anchoredPosition = new Vector2(75f, height);
                m_icon = obj.transform.Find("Icon").GetComponent<Image>();
                m_circle = obj.GetComponent<Image>();
                m_circle.sprite = CommonMethod.GetBuffCircle(m_type);
                m_icon.sprite = CommonMethod.GetBuffIcon(m_type);
                RefreshTime(time);
            }

            /// <summary>
            /// Resets both the total and the remaining time, so the ring is full again and fills
            /// against the new duration.
            /// </summary>
            public void RefreshTime(float time)
            {
                m_flasttime = time;
                m_fcurtime = time;
                m_circle.fillAmount = 1f;
            }

            /// <summary>
            /// Starts a 0.4 s slide from the current y to y.
            /// </summary>
            public void SetTargetY(float y)
            {
                m_fmovetime = m_fmaxtime;
                m_fstartY = m_trans.anchoredPosition.y;
                m_ftargetY = y;
            }

            /// <summary>
            /// 返回false表示buff已结束
            /// </summary>
            public bool Update(float time)
            {
                if (m_fmovetime > 0f)
                {
                    float y = Mathf.Lerp(m_ftargetY, m_fstartY, m_fmovetime / m_fmaxtime);
                    m_trans.anchoredPosition = new Vector2(m_trans.anchoredPosition.x, y);
                    m_fmovetime -= time;
                    if (m_fmovetime < 0f)
                    {
                        m_trans.anchoredPosition = new Vector2(m_trans.anchoredPosition.x, m_ftargetY);
                    }
                }

                m_fcurtime -= time;
                if (m_fcurtime <= 0f)
                {
                    return false;
                }

                m_circle.fillAmount = m_fcurtime / m_flasttime;
                return true;
            }

            public BuffType GetBuffType()
            {
                return m_type;
            }

            public Vector2 GetAnchoredPos()
            {
                return m_trans.anchoredPosition;
            }

            public void Destroy()
            {
                GameObject.Destroy(m_obj);
            }

            private GameObject m_obj;
            private BuffType m_type;
            private float m_flasttime;
            private float m_fstartY;
            private float m_ftargetY;
            private float m_fcurtime;
            private Image m_icon;
            private Image m_circle;
            private RectTransform m_trans;
            private float m_fmovetime;
            private float m_fmaxtime = 0.4f;
        }

        /// <summary>
        /// An icon flying to its buff slot over 0.5 s. The target is recomputed every update,
        /// because slots shift as buffs come and go.
        /// </summary>
        public class UIFlyBuff
        {
            public UIFlyBuff(GameObject obj, BuffType type, Vector2 pos, MainPanel panel, System.Action action)
            {
                m_obj = obj;
                m_type = type;
                m_panel = panel;
                m_action = action;
                m_StartPos = pos;
                m_trans = obj.GetComponent<RectTransform>();
                m_trans.anchoredPosition = m_StartPos;

                Image icon = obj.transform.Find("Icon").GetComponent<Image>();
                Image circle = obj.GetComponent<Image>();
                circle.sprite = CommonMethod.GetBuffCircle(m_type);
                icon.sprite = CommonMethod.GetBuffIcon(m_type);
                m_Endpos = GetEndPos();
            }

            public void Update(float time)
            {
                Vector2 endPos = GetEndPos();
                // If the slot moved, the flight restarts from the current position toward the new
                // target, using the time still left as the new duration. It still arrives on the
                // original schedule.
                if (endPos.Equals(m_Endpos))
                {
                    m_fLastTime -= time;
                }
                else
                {
                    //目标位置变化时从当前位置重新飞行
                    m_fMaxTime = m_fLastTime;
                    m_fLastTime -= time;
                    m_StartPos = m_trans.anchoredPosition;
                    m_Endpos = endPos;
                }

                if (m_fLastTime > 0f)
                {
                    m_trans.anchoredPosition = Vector2.Lerp(m_StartPos, m_Endpos, 1f - m_fLastTime / m_fMaxTime);
                }
                else
                {
                    // Arrival: snaps into place, creates the buff through BuffManager, runs the
                    // callback and removes itself from the panel's list.
                    m_trans.anchoredPosition = m_Endpos;
                    Singleton<BuffManager>.Instance.AddBuff(m_type);
                    if (m_action != null)
                    {
                        m_action();
                    }
                    m_panel.RemoveUIFlyBuff(this);
                }
            }

            /// <summary>
            /// Aims at an existing buff of the same type if one is shown, otherwise at the slot a
            /// new buff would take. x = 75 matches BuffUI's column.
            /// </summary>
            private Vector2 GetEndPos()
            {
                BuffUI buff = m_panel.FindBuff(m_type);
                if (buff != null)
                {
                    return buff.GetAnchoredPos();
                }
                return new Vector2(75f, m_panel.GetNewBuffPos());
            }

            public void Destroy()
            {
                GameObject.Destroy(m_obj);
            }

            private GameObject m_obj;
            private BuffType m_type;
            private RectTransform m_trans;
            private MainPanel m_panel;
            private System.Action m_action;
            private float m_fLastTime = 0.5f;
            private float m_fMaxTime = 0.5f;
            private Vector2 m_StartPos = Vector2.zero;
            private Vector2 m_Endpos = Vector2.zero;
        }

        #endregion

        #region Popup Tips

        /// <summary>
        /// Shows the item for a tip type. Types without an item only log an error.
        /// </summary>
        private void ShowPopUpTips(PopUpTipsType type)
        {
            PopUpTipsItem popUpItem;
            if (m_dictPopUpTips.TryGetValue(type, out popUpItem))
            {
                popUpItem.Show();
            }
            else
            {
                HDebug.LogError("No This PopUp Item ，type is " + type);
            }

        }

        private void HidePopUpTips(PopUpTipsType type)
        {
            PopUpTipsItem popUpItem;
            if (m_dictPopUpTips.TryGetValue(type, out popUpItem))
            {
                popUpItem.Hide();
            }
            else
            {
                HDebug.LogError("No This PopUp Item ，type is " + type);
            }
        }

        void ITipsCallBack.OnPopUpTipsShow(PopUpTipsType type)
        {
            ShowPopUpTips(type);
        }

        void ITipsCallBack.OnPopUpTipsHide(PopUpTipsType type)
        {
            HidePopUpTips(type);
        }

        /// <summary>
        /// Only the menu button's red point is handled. Its count text comes from TipsManager each
        /// time it is set.
        /// </summary>
        void ITipsCallBack.RedPointSet(RedPointType type, bool active)
        {
            switch (type)
            {
                case RedPointType.MenuBtn:
                    m_menuRedPoint.gameObject.SetActive(active);
                    m_menuRedPointCount.text = Singleton<TipsManager>.Instance.GetMenuRedPointCount().ToString();
                    break;
            }
        }

        /// <summary>
        /// Syncs visibility only. The count text is filled by the next RedPointSet call.
        /// </summary>
        private void InitRedPoint()
        {
            bool active = Singleton<TipsManager>.Instance.GetRedPointState(RedPointType.MenuBtn);
            m_menuRedPoint.gameObject.SetActive(active);
        }

        /// <summary>
        /// A slide-in tip button. When shown it starts shifted right by its own width and moves to
        /// its layout position over 1.5 s with DOTween.
        /// </summary>
        private class PopUpTipsItem
        {
            public PopUpTipsItem(Transform trans, PopUpTipsType type)
            {
                m_trans = trans;
                m_button = m_trans.Find("Button").GetComponent<Button>();

                targetPos = m_button.transform.localPosition;
                originPos = targetPos + new Vector3(m_button.transform.GetComponent<RectTransform>().rect.width, 0, 0);

                m_bVisible = false;
                Set(type);
                Hide();
            }

            /// <summary>
            /// Each tip clears its own flag in TipsManager, plays the click sound and opens a
            /// panel. The claw-chip tip opens Enhance at the next claw level when one exists: with
            /// 5 configured claws, level 3 opens 4 and level 4 stays 4.
            /// </summary>
            private void Set(PopUpTipsType type)
            {
                m_button.onClick.RemoveAllListeners();
                switch (type)
                {
                    case PopUpTipsType.GetClawChip:
                        m_button.onClick.AddListener(() =>
                        {
                            Singleton<TipsManager>.Instance.SetPopUpTips(PopUpTipsType.GetClawChip, false);
                            int lv = (int)Singleton<DataManager>.Instance.Get(ValueType.ClawsEnhanceLV);
                            if (lv + 1 < Singleton<JsonConfigManager>.Instance.ClawsDic.Count)
                            {
                                ++lv;
                            }

                            MonoSingleton<SyviBex.AudioManager>.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
                            Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Enhance, lv);
                        });
                        break;
                    case PopUpTipsType.FreeLottery:
                        m_button.onClick.AddListener(() =>
                        {
                            Singleton<TipsManager>.Instance.SetPopUpTips(PopUpTipsType.FreeLottery, false);
                            MonoSingleton<SyviBex.AudioManager>.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
                            Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Lottery);
                        });
                        break;
                    case PopUpTipsType.MissionReward:
                        m_button.onClick.AddListener(() =>
                        {
                            Singleton<TipsManager>.Instance.SetPopUpTips(PopUpTipsType.MissionReward, false);
                            MonoSingleton<SyviBex.AudioManager>.Instance.PlaySound(SyviBex.SoundType.Sound_ButtonClick);
                            Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Task);
                        });
                        break;
                }
            }

            /// <summary>
            /// Animates only when hidden, so repeated shows do not restart the slide.
            /// </summary>
            public void Show()
            {
                if (!m_bVisible)
                {
                    m_button.transform.localPosition = originPos;
                    m_button.transform.DOLocalMoveX(targetPos.x, 1.5f);
                    m_trans.gameObject.SetActive(true);
                    m_bVisible = true;
                }
            }

            /// <summary>
            /// Hides without stopping a running slide tween; Show resets the position before the
            /// next slide.
            /// </summary>
            public void Hide()
            {
                m_trans.gameObject.SetActive(false);
                m_bVisible = false;
            }

            private Transform m_trans;
            private Button m_button;
            private bool m_bVisible;
            private Vector3 targetPos = Vector3.zero;
            private Vector3 originPos = Vector3.zero;
        }

        public enum PopUpTipsType
        {
            GetClawChip,
            FreeLottery,
            MissionReward
        }

        private enum RareGetState
        {
            WatchAD,    //未解锁
            AfterWatch, //已解锁未领取
            Hide        //领取或稀有娃娃出现
        }
        #endregion
    }
}
