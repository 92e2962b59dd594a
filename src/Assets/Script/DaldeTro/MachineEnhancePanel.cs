/*
 * Drives the machine upgrade panel: a paged view with one page per machine ID, showing that
 * machine's doll roster, its upgrade or unlock requirements, and buttons to upgrade, unlock,
 * select or change page. Every change of the viewed page goes through m_iMachineKey, and
 * RefreshPage then rebuilds the display from it. RefreshPage resolves the config item and its
 * successor, swaps the background skin, and calls ShowMachine, which decides what the centre,
 * select and arrow buttons do. Button clicks, horizontal drags in Update and the upgrade-machine
 * guide all feed back into that same path. The guide hooks are registered while the panel is shown
 * and removed when it is hidden.
 */
using RalriDor;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SyviBex;

namespace DaldeTro
{
    public class MachineEnhancePanel : PanelBase, IGuideNotify<UpgradeMachineGuideStep>
    {
        /// <summary>
        /// Guide type captured when the panel is shown, so that hiding deregisters exactly what
        /// showing registered, even if the current guide changes in between.
        /// </summary>
        private GuideType m_guideType;

        private Text m_dollsTotalEarn;
        private Text m_clawsNum;

        private Image m_machineBG;

        private Button m_centerBtn;
        private Image m_centerBtnImg;
        private Text m_centerBtnTxt;
        private Text m_highestLvTxt;
        private Transform m_growLvTrans;

        /// <summary>
        /// Three alternative layouts for the growth bullet list, holding 1, 2 and 3 lines;
        /// ShowGrowText shows only the one whose size matches the list.
        /// </summary>
        private List<TextItem> m_textItemList = new List<TextItem>();

        private Image m_dollsCollectProgress;
        private Text m_dollsCollectProgressTxt;
        private Image m_chipsCollectProgress;
        private Text m_chipsCollectProgressTxt;

        private Transform m_tabListRoot;
        /// <summary>
        /// One tab image per machine ID; index i stands for machine ID i + 1.
        /// </summary>
        private List<Image> m_tabImgList = new List<Image>();
        private GameObject m_tabImgPrefab;
        private Sprite m_selectedTab;
        private Sprite m_unSelectedTab;

        private Button m_leftBtn;
        private Button m_rightBtn;

        private Button m_closeBtn;

        private Button m_selectBtn;
        private Image m_selectBtnImg;
        private Text m_machineNameTxt;

        private Transform m_dollsListRoot;
        private List<DollsShowItem> m_dollsItemList = new List<DollsShowItem>();

        private int m_iMaxTabNum;

        /// <summary>
        /// Set on each press and cleared after the first page turn, so one drag turns at most one
        /// page.
        /// </summary>
        private bool m_bDragDetect;
        private Vector3 m_downPos = Vector3.zero;
        /// <summary>
        /// Horizontal travel, in the screen pixel units of Input.mousePosition, that a drag must
        /// exceed before it turns a page.
        /// </summary>
        private static readonly float s_fMoveLimit = 30f;

        /// <summary>
        /// Machine ID of the viewed page; it is always rederived from m_iMachineKey in RefreshPage
        /// and never set on its own.
        /// </summary>
        private int m_iMachineID = 1;
        /// <summary>
        /// Config key naming one machine at one level; this is the real page state that RefreshPage
        /// reads.
        /// </summary>
        private int m_iMachineKey = 1;
        private MachineItem m_currentMachineItem;
        /// <summary>
        /// Config entry after the current one; null, or an entry with another machine ID, means the
        /// current machine is at its top level.
        /// </summary>
        private MachineItem m_nextMachineItem;

        /// <summary>
        /// These three are reassigned by ShowMachine and its helpers on every refresh, and the
        /// click handlers only dispatch on them.
        /// </summary>
        private CenterBtnClickFunc m_centerBtnFunc;
        private RightBtnClickFunc m_rightBtnFunc;
        private SelectBtnClickFunc m_selectBtnFunc;

        /// <summary>
        /// Starts at 0, so the first refresh loads a background unless the first machine's skin
        /// value is itself 0.
        /// </summary>
        private int m_iCurrentSkin = 0;

        public MachineEnhancePanel()
        {
            Init(PanelLayer.Foreground, PanelType.MachineEnhance, BannerAttr.DontNeed);
        }

        /// <summary>
        /// On ClickUpgrade, opens the global guide panel. It first shows only a tip text with no
        /// highlight, and the callback passed to SetMask then hides the text and places a click
        /// finger over the centre button. On Finished, the guide panel is rolled back.
        /// </summary>
        void IGuideNotify<UpgradeMachineGuideStep>.NotifyStep(UpgradeMachineGuideStep cur)
        {
            switch (cur)
            {
                case UpgradeMachineGuideStep.ClickUpgrade:
                    {
                        var panel = UIControlManager.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                        // The screen point is captured now, so the callback reuses this position
                        // even if the button moves later.
                        var v = (Vector2)(Camera.main.WorldToScreenPoint(m_centerBtn.transform.position));
                        panel.SetGuideInfo(new Vector4(0, 0, 0, 0), GlobalGuidePanel.FingerType.None, false);
                        var rectTrans = m_centerBtn.transform.GetComponent<RectTransform>();
                        panel.SetTextInfo(GlobalGuidePanel.TxtBGShape.Tips, "升级娃娃机可解锁更多娃娃，提升抓娃娃的金币收益与出战爪子的数量\n", -1);
                        panel.SetMask(2f, () =>
                        {
                            panel.HideTextInfo();
                            panel.SetGuideInfo(new Vector4(v.x, v.y, rectTrans.rect.width, rectTrans.rect.height), GlobalGuidePanel.FingerType.Click, true);
                        });
                    }
                    break;
                case UpgradeMachineGuideStep.Finished:
                    UIControlManager.Instance.RollBack(PanelType.GlobalGuide);
                    break;
            }
        }

        /// <summary>
        /// Registers for guide step notifications only when the active guide is the upgrade-machine
        /// one.
        /// </summary>
        private void CheckGuideRegist()
        {
            m_guideType = PlayerGuide.Instance.GetCurGuideType();
            switch (m_guideType)
            {
                case GuideType.UpgradeMachineGuide:
                    PlayerGuide.Instance.Regist<UpgradeMachineGuideStep>(this);
                    break;
                default:
                    break;
            }
        }
        private void CheckGuideDeregist()
        {
            switch (m_guideType)
            {
                case GuideType.UpgradeMachineGuide:
                    PlayerGuide.Instance.Deregist<UpgradeMachineGuideStep>(this);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Caches the UI references found by hierarchy path and wires every button. It also builds
        /// one tab per configured machine by cloning the tab already in the hierarchy.
        /// </summary>
        public override void Init()
        {
            base.Init();
            m_machineBG = base.transform.Find("BG").GetComponent<Image>();

            m_centerBtn = base.transform.Find("Frame/CenterBtn").GetComponent<Button>();
            m_centerBtn.onClick.RemoveAllListeners();
            // The click is acted on before the guide is stepped, so the guide advances after the
            // upgrade or unlock has been applied.
            m_centerBtn.onClick.AddListener(() =>
            {
                ClickCenterBtn();
                PlayerGuide.Instance.Step(GuideType.UpgradeMachineGuide, UpgradeMachineGuideStep.ClickUpgrade);
            });
            m_centerBtnImg = m_centerBtn.GetComponent<Image>();
            m_centerBtnTxt = base.transform.Find("Frame/CenterBtn/Text").GetComponent<Text>();
            m_dollsTotalEarn = base.transform.Find("Earn/DollsEarn").GetComponent<Text>();
            m_clawsNum = base.transform.Find("Earn/ClawsNum").GetComponent<Text>();
            m_highestLvTxt = base.transform.Find("Frame/HighestLevel").GetComponent<Text>();
            m_growLvTrans = base.transform.Find("Frame/LevelGrow");
            m_dollsCollectProgress = m_growLvTrans.Find("DollsCollect/ProgressBG/Image").GetComponent<Image>();
            m_dollsCollectProgressTxt = m_growLvTrans.Find("DollsCollect/ProgressBG/Text").GetComponent<Text>();
            m_chipsCollectProgress = m_growLvTrans.Find("ChipCollect/ProgressBG/Image").GetComponent<Image>();
            m_chipsCollectProgressTxt = m_growLvTrans.Find("ChipCollect/ProgressBG/Text").GetComponent<Text>();
            // Item i gets i + 1 lines, matching the child objects Text0, Text1 and Text2 under
            // LevelGrow.
            for (int i = 0; i < 3; i++)
            {
                m_textItemList.Add(new TextItem(base.transform.Find("Frame/LevelGrow/Text" + i), i + 1));
            }

            m_machineNameTxt = base.transform.Find("Frame/NameBG/Text").GetComponent<Text>();

            m_tabListRoot = base.transform.Find("Frame/TabList");
            m_tabImgPrefab = base.transform.Find("Frame/TabList/Image").gameObject;
            // The tab that already exists in the hierarchy is used as tab 1, so the loop below
            // adds only total minus one clones; with 5 machines it creates 4.
            m_tabImgList.Add(m_tabImgPrefab.GetComponent<Image>());
            m_selectedTab = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "CollectionRedFrame");
            m_unSelectedTab = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "CollectionWhiteFrame");

            m_dollsListRoot = base.transform.Find("Frame/DollsList");

            m_closeBtn = base.transform.Find("CloseBtn").GetComponent<Button>();
            m_closeBtn.onClick.RemoveAllListeners();
            m_closeBtn.onClick.AddListener(() =>
            {
                // On close, the panel rolls back, the main panel's rare-ad state is refreshed, and
                // a close sound plays.
                UIControlManager.Instance.RollBack(this);
                UIControlManager.Instance.GetPanel<MainPanel>(PanelType.Main).RefreshAdsGetRare();
                AudioManager.Instance.PlaySound(SoundType.Sound_Close);
            });

            m_selectBtn = base.transform.Find("Frame/NameBG/Text/Select").GetComponent<Button>();
            m_selectBtn.onClick.RemoveAllListeners();
            m_selectBtn.onClick.AddListener(() => { ClickSelectBtn(); });
            m_selectBtnImg = base.transform.Find("Frame/NameBG/Text/Select/Right").GetComponent<Image>();

            m_iMaxTabNum = JsonConfigManager.Instance.GetTotalMachineNum();
            for (int i = 1; i < m_iMaxTabNum; i++)
            {
                var tempObj = GameObject.Instantiate(m_tabImgPrefab);
                tempObj.transform.SetParent(m_tabListRoot);
                tempObj.transform.localScale = Vector3.one;
                tempObj.transform.localPosition = Vector3.zero;
                m_tabImgList.Add(tempObj.GetComponent<Image>());
            }
            m_leftBtn = base.transform.Find("Frame/LeftBtn").GetComponent<Button>();
            m_leftBtn.onClick.RemoveAllListeners();
            m_leftBtn.onClick.AddListener(() =>
            {
                AudioManager.Instance.PlaySound(SoundType.Sound_ButtonClick);
                PageTurn(true);
            });
            m_rightBtn = base.transform.Find("Frame/RightBtn").GetComponent<Button>();
            m_rightBtn.onClick.RemoveAllListeners();
            m_rightBtn.onClick.AddListener(() => { ClickRightBtn(); });
        }

        /// <summary>
        /// Chooses the starting page by walking the configured machine IDs in order and taking the
        /// first one whose saved level is below its maximum. For example, if machine 1 is maxed and
        /// machine 2 is at level 3, the key for (2, 3) is used. When every machine is maxed, the
        /// panel falls back to the currently selected machine.
        /// </summary>
        public override void OnPanelShow()
        {
            base.OnPanelShow();
            int machineTotalNum = JsonConfigManager.Instance.m_machineIDList.Count;
            bool foundNotMax = false;
            for (int i = 0; i < machineTotalNum; i++)
            {
                var curID = JsonConfigManager.Instance.m_machineIDList[i];
                var iLV = DataManager.Instance.Get<int, int>(ValueType.MachineLV, curID);
                if (JsonConfigManager.Instance.GetMachineMaxLevelByID(curID) != iLV)
                {
                    m_iMachineKey = JsonConfigManager.Instance.GetMachineKeyFromIDLevel(curID, iLV);
                    foundNotMax = true;
                    break;
                }
            }
            if (!foundNotMax)
            {
                m_iMachineKey = MachineDataManager.Instance.GetCurMachineKey();
            }
            // The guide is registered after the refresh, so any step notification can find the
            // centre button already laid out.
            RefreshPage();
            CheckGuideRegist();
        }

        public override void OnPanelHide()
        {
            base.OnPanelHide();
            CheckGuideDeregist();
        }

        #region OnInput

        /// <summary>
        /// Turns pages on horizontal drags. For example, with a press at x = 500 and the pointer
        /// now at x = 460, the difference 40 exceeds 30, which is treated as a leftward drag and
        /// goes to the previous machine; a difference of -40 goes to the next one.
        /// </summary>
        public void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                m_downPos = Input.mousePosition;
                m_bDragDetect = true;
            }
            if (m_bDragDetect && Input.GetMouseButton(0))
            {
                if (m_downPos.x - Input.mousePosition.x > s_fMoveLimit)
                {
                    m_bDragDetect = false;
                    // There is no page before machine 1; m_bDragDetect is already cleared, so this
                    // drag is spent without turning.
                    if (m_iMachineID == 1)
                    {
                        return;
                    }
                    PageTurn(true);
                    AudioManager.Instance.PlaySound(SoundType.Sound_ButtonClick);
                }
                else if (m_downPos.x - Input.mousePosition.x < -s_fMoveLimit)
                {
                    m_bDragDetect = false;
                    // The same guard applies at the last page, where there is no next machine.
                    if (m_iMachineID == m_iMaxTabNum)
                    {
                        return;
                    }
                    PageTurn(false);
                    AudioManager.Instance.PlaySound(SoundType.Sound_ButtonClick);
                }
            }
        }

        #endregion

        #region ClickBtnFunc

        /// <summary>
        /// Acts on the mode that ShowMachine chose. Upgrade and unlock call the machine manager and
        /// then jump the view to the key the manager reports as current before refreshing. The two
        /// tip modes only show a message and play a fail sound.
        /// </summary>
        private void ClickCenterBtn()
        {
            switch (m_centerBtnFunc)
            {
                case CenterBtnClickFunc.Upgrade:
                    {
                        MachineDataManager.Instance.EhanceMachine(m_iMachineID);
                        AudioManager.Instance.PlaySound(SoundType.Sound_UseDiamond);

                        m_iMachineKey = MachineDataManager.Instance.GetCurMachineKey();
                        RefreshPage();
                    }
                    break;
                case CenterBtnClickFunc.Unlock:
                    {
                        MachineDataManager.Instance.UnlockMachine(m_iMachineID);
                        AudioManager.Instance.PlaySound(SoundType.Sound_UseDiamond);
                        m_iMachineKey = MachineDataManager.Instance.GetCurMachineKey();
                        RefreshPage();
                    }
                    break;
                case CenterBtnClickFunc.UnlockTips:
                    {
                        MessageUtil.ShowMessageTip("未达到解锁条件", 1);
                        AudioManager.Instance.PlaySound(SoundType.Sound_ClickFail);
                    }
                    break;
                case CenterBtnClickFunc.UpgradeTips:
                    {
                        MessageUtil.ShowMessageTip("未达到升级条件", 1);
                        AudioManager.Instance.PlaySound(SoundType.Sound_ClickFail);
                    }
                    break;
            }
        }

        /// <summary>
        /// The right arrow either turns to the next page or shows a tip, depending on the mode set
        /// in SetTurnPageBtn.
        /// </summary>
        private void ClickRightBtn()
        {
            switch (m_rightBtnFunc)
            {
                case RightBtnClickFunc.PageTurn:
                    {
                        PageTurn(false);
                        AudioManager.Instance.PlaySound(SoundType.Sound_ButtonClick);
                    }
                    break;
                case RightBtnClickFunc.Tips:
                    {
                        AudioManager.Instance.PlaySound(SoundType.Sound_ClickFail);
                        MessageUtil.ShowMessageTip("请先把当前娃娃机\n升到最高等级", 1);
                    }
                    break;
            }
        }

        /// <summary>
        /// Selecting makes the viewed key the current machine, and the refresh then marks it as
        /// selected. The toUnlock mode refuses and shows a tip, and None (already selected) does
        /// nothing.
        /// </summary>
        private void ClickSelectBtn()
        {
            switch (m_selectBtnFunc)
            {
                case SelectBtnClickFunc.select:
                    {
                        MachineDataManager.Instance.SelectMachineByKey(m_iMachineKey);
                        AudioManager.Instance.PlaySound(SoundType.Sound_ButtonClick);
                        RefreshPage();
                    }
                    break;
                case SelectBtnClickFunc.toUnlock:
                    {
                        MessageUtil.ShowMessageTip("请先解锁该娃娃机", 1);
                        AudioManager.Instance.PlaySound(SoundType.Sound_ClickFail);
                    }
                    break;
                case SelectBtnClickFunc.None:
                    break;
            }
        }

        #endregion

        #region PublicFunc

        /// <summary>
        /// Moves one machine ID back (isLeft) or forward and loads the key MachineDataManager gives
        /// for that ID. The assertion requires the target to lie within 1 to m_iMaxTabNum. Callers
        /// check the edges beforehand, through the guards in Update and the hidden arrow buttons.
        /// </summary>
        private void PageTurn(bool isLeft)
        {
            int step = 0;
            if (isLeft)
            {
                step = -1;
            }
            else
            {
                step = 1;
            }
            var t = m_iMachineID + step;
            HDebug.Assert(t > 0 && t <= m_iMaxTabNum, "MachineID Error");
            m_iMachineKey = MachineDataManager.Instance.GetMachineKeyByID(t);
            RefreshPage();
        }

        /// <summary>
        /// Resolves the key into its config item, takes the machine ID from it and fetches the
        /// successor entry. The background sprite is reloaded only when the skin number changes, so
        /// paging between machines that share a skin does no load.
        /// </summary>
        private void RefreshPage()
        {
            m_currentMachineItem = MachineDataManager.Instance.GetMachineItemByKey(m_iMachineKey);
            m_iMachineID = m_currentMachineItem.MachineID;
            m_nextMachineItem = MachineDataManager.Instance.GetNextMachineItem(m_currentMachineItem);
            // The skin dictionary is indexed by machine ID; an ID with no entry would throw here.
            var skinItem = JsonConfigManager.Instance.MachineSkinDic[m_iMachineID];
            if (skinItem.Skin != m_iCurrentSkin)
            {
                m_iCurrentSkin = skinItem.Skin;
                m_machineBG.sprite = Resources.Load<Sprite>("Sprites/MachineEnhance/MachineEnhanceBGSprite" + m_iCurrentSkin);
            }
            ShowMachine();
        }

        /// <summary>
        /// Rebuilds all visible state for the current page. The centre area has three outcomes.
        /// When this machine is at its top level, or when the previous machine is not yet maxed,
        /// the centre button is hidden and a message is shown. Otherwise the requirement progress,
        /// the growth list and an enabled or greyed unlock/upgrade button are shown.
        /// </summary>
        private void ShowMachine()
        {
            SetPageView();
            m_dollsTotalEarn.text = MachineDataManager.Instance.GetMaxGoldRate() + "%";
            m_clawsNum.text = MachineDataManager.Instance.GetMaxHandNum() + "";
            m_machineNameTxt.text = m_currentMachineItem.MachineName;

            #region dollsList
            SetDollsList();
            #endregion

            #region grownPanel
            // The config lists levels in order, so the successor belonging to a different machine,
            // or being absent, means no further level exists for this one.
            if (m_nextMachineItem == null || m_nextMachineItem.MachineID != m_currentMachineItem.MachineID)
            {
                m_centerBtn.gameObject.SetActive(false);
                m_highestLvTxt.gameObject.SetActive(true);
                m_highestLvTxt.text = "当前娃娃机已达到最高等级";
                m_growLvTrans.gameObject.SetActive(false);
            }
            else
            {
                // Machine N can grow only after machine N - 1 has reached its maximum level;
                // machine 1 has no prerequisite.
                bool isPreMachineMax = false;
                if (m_iMachineID > 1)
                {
                    var preID = m_iMachineID - 1;
                    var preLV = JsonConfigManager.Instance.GetMachineMaxLevelByID(preID);
                    if (DataManager.Instance.Get<int, int>(ValueType.MachineLV, preID) < preLV)
                    {
                        isPreMachineMax = false;
                    }
                    else
                    {
                        isPreMachineMax = true;
                    }
                }
                else
                {
                    isPreMachineMax = true;
                }

                if (!isPreMachineMax)
                {
                    m_centerBtn.gameObject.SetActive(false);
                    m_highestLvTxt.gameObject.SetActive(true);
                    m_highestLvTxt.text = "上一个娃娃机未达到最高等级";
                    m_growLvTrans.gameObject.SetActive(false);
                }
                else
                {
                    m_centerBtn.gameObject.SetActive(true);
                    m_highestLvTxt.gameObject.SetActive(false);
                    m_growLvTrans.gameObject.SetActive(true);
                    // The dolls requirement is compared against the number of collected doll keys,
                    // and the chips requirement against the stored chip count.
                    var curDollsNum = DataManager.Instance.dollkeylist.Count;
                    var needDollsNum = m_currentMachineItem.NeedDollsNum;

                    var curChipsNum = (int)DataManager.Instance.Get(ValueType.MachineChipsNum);
                    var needNum = m_currentMachineItem.NeedNum;

                    m_dollsCollectProgressTxt.text = curDollsNum.ToString() + "/" + needDollsNum.ToString();
                    // Float division gives a fractional fill that is capped at 1. For example, 3
                    // of 5 dolls gives 0.6, and 7 of 5 gives 1.4, which is shown as 1 while the
                    // text still reads 7/5.
                    var progress = curDollsNum * 1.0f / needDollsNum;
                    m_dollsCollectProgress.fillAmount = progress >= 1 ? 1 : progress;

                    m_chipsCollectProgressTxt.text = curChipsNum.ToString() + "/" + needNum.ToString();
                    progress = curChipsNum * 1.0f / needNum;
                    m_chipsCollectProgress.fillAmount = progress >= 1 ? 1 : progress;


                    List<string> growList = new List<string>();
                    // A doll list of a different length at the next level is taken to mean that
                    // new dolls unlock.
                    if (m_currentMachineItem.DollList.Length != m_nextMachineItem.DollList.Length)
                    {
                        growList.Add("解锁新的娃娃");
                    }
                    if (m_currentMachineItem.HandNum < m_nextMachineItem.HandNum)
                    {
                        growList.Add("勾爪上限+1");
                    }

                    // The gold-rate line is always added, so growList holds 1 to 3 entries, which
                    // is the range ShowGrowText can display.
                    var d = m_nextMachineItem.GoldRate - m_currentMachineItem.GoldRate;
                    growList.Add("单局金币收益 +" + d + "%");
                    ShowGrowText(growList);

                    // Level 0 marks a machine that has not been unlocked yet, so the button offers
                    // unlock instead of upgrade. Both the chip and doll requirements must be met
                    // for the active mode; otherwise the button is greyed and only shows a tip.
                    if (m_currentMachineItem.Level == 0)
                    {
                        m_centerBtnTxt.text = "解锁";
                        if (curChipsNum >= m_currentMachineItem.NeedNum && curDollsNum >= m_currentMachineItem.NeedDollsNum)
                        {
                            m_centerBtnImg.color = Color.white;
                            m_centerBtnFunc = CenterBtnClickFunc.Unlock;
                        }
                        else
                        {
                            m_centerBtnImg.color = Color.gray;
                            m_centerBtnFunc = CenterBtnClickFunc.UnlockTips;
                        }
                    }
                    else
                    {
                        m_centerBtnTxt.text = "升级";
                        if (curChipsNum >= m_currentMachineItem.NeedNum && curDollsNum >= m_currentMachineItem.NeedDollsNum)
                        {
                            m_centerBtnImg.color = Color.white;
                            m_centerBtnFunc = CenterBtnClickFunc.Upgrade;
                        }
                        else
                        {
                            m_centerBtnImg.color = Color.gray;
                            m_centerBtnFunc = CenterBtnClickFunc.UpgradeTips;
                        }
                    }
                }
                #endregion
            }
            SetMachineSelectBtn();
            SetTurnPageBtn();
        }

        /// <summary>
        /// Highlights the tab at index m_iMachineID - 1 and resets every other tab.
        /// </summary>
        private void SetPageView()
        {
            for (int i = 0; i < m_tabImgList.Count; i++)
            {
                if (i + 1 == m_iMachineID)
                {
                    m_tabImgList[i].sprite = m_selectedTab;
                }
                else
                {
                    m_tabImgList[i].sprite = m_unSelectedTab;
                }
            }
        }

        /// <summary>
        /// For a page other than the selected machine, the check mark is hidden, and selection is
        /// allowed only if the machine is unlocked (level is not 0). For the selected machine, the
        /// check mark is shown and clicks do nothing.
        /// </summary>
        private void SetMachineSelectBtn()
        {
            var cur = MachineDataManager.Instance.GetCurMachineKey();
            if (m_iMachineKey != cur)
            {
                m_selectBtnImg.enabled = false;
                if (m_currentMachineItem.Level == 0)
                {
                    m_selectBtnFunc = SelectBtnClickFunc.toUnlock;
                }
                else
                {
                    m_selectBtnFunc = SelectBtnClickFunc.select;
                }
            }
            else
            {
                m_selectBtnFunc = SelectBtnClickFunc.None;
                m_selectBtn.gameObject.SetActive(true);
                m_selectBtnImg.enabled = true;
            }
        }

        /// <summary>
        /// Hides the arrow that would lead past either end. With a single machine, both arrows are
        /// hidden.
        /// </summary>
        private void SetTurnPageBtn()
        {
            if (m_iMaxTabNum == 1)
            {
                m_leftBtn.gameObject.SetActive(false);
                m_rightBtn.gameObject.SetActive(false);
            }
            else if (m_iMachineID == 1)
            {
                m_leftBtn.gameObject.SetActive(false);
                m_rightBtn.gameObject.SetActive(true);
                m_rightBtnFunc = RightBtnClickFunc.PageTurn;
            }
            else if (m_iMachineID == m_iMaxTabNum)
            {
                m_leftBtn.gameObject.SetActive(true);
                m_rightBtn.gameObject.SetActive(false);
            }
            else
            {
                m_leftBtn.gameObject.SetActive(true);
                m_rightBtn.gameObject.SetActive(true);
                m_rightBtnFunc = RightBtnClickFunc.PageTurn;
            }
        }

        /// <summary>
        /// Shows every doll the machine can ever hold, taken from its max-level config entry, and
        /// marks as unlocked those in the current level's list. A level-0 machine therefore shows
        /// all of its dolls as locked.
        /// </summary>
        private void SetDollsList()
        {
            List<int> unLockList = new List<int>();
            if (m_currentMachineItem.Level != 0)
            {
                for (int i = 0; i < m_currentMachineItem.DollList.Length; i++)
                {
                    unLockList.Add(m_currentMachineItem.DollList[i]);
                }
            }
            // Items from the previous page are destroyed before the new ones are created, so
            // paging does not pile up doll objects.
            for (int i = m_dollsItemList.Count - 1; i >= 0; i--)
            {
                m_dollsItemList[i].Remove();
            }
            m_dollsItemList.Clear();

            var maxLv = JsonConfigManager.Instance.GetMachineMaxLevelByID(m_iMachineID);
            // The max-level entry is looked up so the roster is the same on every level of this
            // machine.
            var maxLvKey = JsonConfigManager.Instance.GetMachineKeyFromIDLevel(m_iMachineID, maxLv);

            var maxLvMachineItem = MachineDataManager.Instance.GetMachineItemByKey(maxLvKey);
            var dollIDList = new List<int>(maxLvMachineItem.DollList);

            var num = dollIDList.Count;
            for (int i = 0; i < num; i++)
            {
                var dollID = dollIDList[i];
                var item = JsonConfigManager.Instance.GetItemFromID(dollID, 0);
                GameObject prefab = this.GetDollsPrefab(item.prefab);

                var tempObj = GameObject.Instantiate(prefab);
                tempObj.transform.SetParent(m_dollsListRoot);
                tempObj.transform.localScale = Vector3.one * 0.55f;
                tempObj.transform.localPosition = Vector3.zero;
                DollsShowItem d = new DollsShowItem(tempObj.transform);
                if (unLockList.Contains(dollID))
                {
                    d.Set(true);
                }
                else
                {
                    d.Set(false);
                }
                m_dollsItemList.Add(d);
            }
        }

        /// <summary>
        /// Loads a doll prefab by name from the CollectionDolls resources folder and asserts that
        /// it exists before returning it.
        /// </summary>
        private GameObject GetDollsPrefab(string prefab)
        {
            var path = "Prefabs/CollectionDolls/" + prefab;
            var res = Resources.Load<GameObject>(path);
            HDebug.Assert(res != null, "No Doll's Prefab, prefab Is" + prefab);
            return res;
        }

        /// <summary>
        /// Hides all three layouts and shows only the one sized for the list. With 2 entries, item
        /// index 1 (two lines) is shown and filled. An empty list leaves all three hidden.
        /// </summary>
        private void ShowGrowText(List<string> list)
        {
            int num = list.Count;  //最多3条
            for (int i = 0; i < 3; i++)
            {
                m_textItemList[i].Hide();
            }
            if (num > 0)
            {
                m_textItemList[num - 1].Show();
                m_textItemList[num - 1].Set(list);
            }
        }

        #endregion

        #region Other Class

        /// <summary>
        /// Wraps one instantiated doll preview with a locked and an unlocked child, of which Set
        /// keeps exactly one active.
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
                m_locked = trans.Find("locked");
                m_selectedImg = trans.Find("selected");
                // The selected marker is always hidden on this panel.
                m_selectedImg.gameObject.SetActive(false);
            }

            /// <summary>
            /// Clears the child references and destroys the whole preview object; the wrapper must
            /// not be used after this.
            /// </summary>
            public void Remove()
            {
                m_unlocked = null;
                m_locked = null;
                m_selectedImg = null;
                GameObject.Destroy(m_obj);
            }

            public void Set(bool isUnlock)
            {
                if (isUnlock)
                {
                    m_unlocked.gameObject.SetActive(true);
                    m_locked.gameObject.SetActive(false);
                }
                else
                {
                    m_unlocked.gameObject.SetActive(false);
                    m_locked.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Mode of the centre button, chosen in ShowMachine from the machine's level and whether
        /// both requirements are met.
        /// </summary>
        private enum CenterBtnClickFunc
        {
            Upgrade,
            Unlock,
            UpgradeTips,    //不满足升级条件
            UnlockTips      //不满足解锁条件
        }

        private enum RightBtnClickFunc
        {
            PageTurn,
            Tips       //不满足升级条件
        }

        /// <summary>
        /// Mode of the select button, chosen in SetMachineSelectBtn; None applies when the viewed
        /// machine is already the selected one.
        /// </summary>
        private enum SelectBtnClickFunc
        {
            select,
            toUnlock,
            None
        }

        /// <summary>
        /// Holds a fixed number of line Texts found as children Text0 to Text{num - 1}.
        /// </summary>
        class TextItem
        {
            private Transform m_trans;
            private int m_iTotal;
            private List<Text> m_textsList = new List<Text>();

            public TextItem(Transform trans, int num)
            {
                m_trans = trans;
                m_iTotal = num;
                for (int i = 0; i < m_iTotal; i++)
                {
                    m_textsList.Add(m_trans.Find("Text" + i).GetComponent<Text>());
                }
            }

            /// <summary>
            /// Writes the entries in order into the lines; the list must not hold more entries than
            /// this item has lines, or the indexing throws.
            /// </summary>
            public void Set(List<string> list)
            {
                int length = list.Count;
                for (int i = 0; i < length; i++)
                {
                    m_textsList[i].text = list[i];
                }
            }
            public void Show()
            {
                m_trans.gameObject.SetActive(true);
            }
            public void Hide()
            {
                m_trans.gameObject.SetActive(false);
            }
        }

        #endregion
    }

}
