/*
 * Shows the claw enhancement screen with one page per claw level; each page has a claw model built
 * on first use, clickable chip slots whose states come from EnhanceManager, three stat bars and an
 * enhance button. BeforePanelShow picks the starting level, SelectTab stores it and sets the
 * page-turn arrows, and RefreshPage rebuilds the page; a chip calls RefreshPage again after it is
 * unlocked. RefreshPage decides the enhance button's action and stores it in m_enhanceBtnFunc, so
 * a click acts on the state from the last refresh. While shown, the panel is registered with
 * PlayerGuide for the claw upgrade guide, and it is deregistered on hide.
 */
using DG.Tweening;
using SyviBex;
using RalriDor;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DaldeTro
{
    /// <summary>
    /// Receives claw upgrade guide steps from PlayerGuide, but only while it is registered, from
    /// OnPanelShow until OnPanelHide.
    /// </summary>
    public class EnhancePanel : PanelBase,IGuideNotify<UpgradeClawGuideStep>
    {
        /// <summary>
        /// Guide type captured at show time, so the same type is deregistered at hide even if the
        /// current guide has changed in between.
        /// </summary>
        GuideType m_guideType;

        Image m_moveSpeedProgress;
        Image m_grabSpeedProgress;
        Image m_grabIntervalProgress;
        Sprite m_chipLockedSprite;
        Sprite m_chipToUnlockedSprite;

        Button m_closeBtn;
        Button m_enhanceBtn;
        Image m_enhanceBtnImg;
        Text m_clawName;
        Text m_skillDesc;
        Button m_leftBtn;
        Button m_rightBtn;
        Transform m_frameRoot;
        /// <summary>
        /// Baseline grab interval for the interval bar, which fills as the claw's interval falls
        /// below this value.
        /// </summary>
        private static double s_fMaxGrabInterval = 1.75;

        /// <summary>
        /// Claw prefabs keyed by level 0 to m_iMaxClawLV - 1, loaded once in Init.
        /// </summary>
        private Dictionary<int, GameObject> m_dicClawPrefabs = new Dictionary<int, GameObject>();
        /// <summary>
        /// Claw models already created for a level, so RefreshPage builds each level's model at
        /// most once and reuses it.
        /// </summary>
        private Dictionary<int, Transform> m_dicClawTrans = new Dictionary<int, Transform>();
        /// <summary>
        /// Chip wrappers keyed by global chip id; ids run on across levels, following the config's
        /// per-level last-id table.
        /// </summary>
        private Dictionary<int, ChipItem> m_dictChipItem = new Dictionary<int, ChipItem>();
        private int m_iCurrentLV;
        /// <summary>
        /// Number of claw levels, so valid page indexes are 0 to 5.
        /// </summary>
        private int m_iMaxClawLV = 6;
        /// <summary>
        /// Action taken by the enhance button; RefreshPage sets it, except when it hides the
        /// button.
        /// </summary>
        private enhanceBtnFunc m_enhanceBtnFunc = enhanceBtnFunc.toCollect;
        #region class ChipItem

        /// <summary>
        /// Wraps one chip slot: shows its sprite and its ring effect for the current state, and
        /// unlocks the chip when it is clicked in the ToUnlock state.
        /// </summary>
        private class ChipItem
        {
            private Transform m_trans;
            private Image m_chipImg;
            private Button m_chipBtn;
            private EnhancePanel m_enhancePanel;

            private Sprite m_lockedSprite;
            private Sprite m_toUnlockSprite;
            private Transform m_toUnlockEffect;
            private int m_id;
            private ChipState m_state;
            /// <summary>
            /// Expects the chip transform to have an Image, a child named "Button" and a child
            /// named "AroundChip"; a missing child fails here or on the first Set.
            /// </summary>
            public ChipItem(Transform tran, EnhancePanel enhancePanel,
                Sprite lockedSprite, Sprite toUnlockSprite, int id)
            {
                m_id = id;
                m_trans = tran;
                m_chipImg = tran.GetComponent<Image>();
                m_chipBtn = tran.Find("Button").GetComponent<Button>();
                // Cleared first because clones of the template chip copy its button, and listeners
                // must not build up on the template.
                m_chipBtn.onClick.RemoveAllListeners();
                m_chipBtn.onClick.AddListener(() =>
                {
                        ChipBtnClick();
                    // The guide is stepped for chip 0 on every click, whatever the chip's state,
                    // after the click handling has run.
                    if (m_id == 0)
                    {
                        Singleton<PlayerGuide>.Instance.Step<UpgradeClawGuideStep>(GuideType.UpgradeClawGuide, UpgradeClawGuideStep.UnlockChip);
                    }
                });
                m_enhancePanel = enhancePanel;
                m_lockedSprite = lockedSprite;
                m_toUnlockSprite = toUnlockSprite;

                m_toUnlockEffect = tran.Find("AroundChip");
            }
            public Transform GetTrans()
            {
                return m_trans;
            }
            /// <summary>
            /// Remembers the state for the click handler, then swaps the visuals; an unlocked chip
            /// hides its image entirely instead of showing a third sprite.
            /// </summary>
            public void Set(ChipState state)
            {
                m_state = state;
                switch (state)
                {
                    case ChipState.Locked:
                        m_chipImg.enabled = true;
                        m_chipImg.sprite = m_lockedSprite;
                        m_toUnlockEffect.gameObject.SetActive(false);
                        break;
                    case ChipState.ToUnlock:
                        m_chipImg.enabled = true;
                        m_chipImg.sprite = m_toUnlockSprite;
                        m_toUnlockEffect.gameObject.SetActive(true);
                        break;
                    case ChipState.Unlock:
                        m_chipImg.enabled = false;
                        m_toUnlockEffect.gameObject.SetActive(false);
                        break;
                }
            }
            /// <summary>
            /// Only a chip in the ToUnlock state reacts: it unlocks through EnhanceManager, then
            /// has the owning panel redraw so the chip counts and the enhance button update.
            /// </summary>
            private void ChipBtnClick()
            {
                switch (m_state)
                {
                    case ChipState.Locked:
                        break;
                    case ChipState.Unlock:
                        break;
                    case ChipState.ToUnlock:
                        AudioManager.Instance.PlaySound(SoundType.Sound_UnlockClawChip);
                        Singleton<EnhanceManager>.Instance.UnlockChip(m_id);
                        m_enhancePanel.RefreshPage();
                        break;
                }
            }
        }

        #endregion
public  EnhancePanel()
        {
            // Sets up the panel as a foreground Enhance panel that needs no banner.
            Init(PanelLayer.Foreground, PanelType.Enhance, BannerAttr.DontNeed);
        
        }

        #region 注销实现相关方法
        /// <summary>
        /// ShowText shows a tip with no finger, and after the 2 second mask it advances the guide
        /// and hides the text; UnlockChip points a click finger at chip 0.
        /// </summary>
        void IGuideNotify<UpgradeClawGuideStep>.NotifyStep(UpgradeClawGuideStep cur)
        {
            switch (cur)
            {
                case UpgradeClawGuideStep.ShowText:
                    var panel = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    panel.SetGuideInfo(Vector4.zero, GlobalGuidePanel.FingerType.None, false);
                    panel.SetTextInfo(GlobalGuidePanel.TxtBGShape.Tips, "解锁拼图可以强化勾爪的各项速度\n", -1f);
                    panel.SetMask(2f, () =>
                    {
                        Singleton<PlayerGuide>.Instance.Step<UpgradeClawGuideStep>(GuideType.UpgradeClawGuide, UpgradeClawGuideStep.ShowText);
                        panel.HideTextInfo();
                    });
                    break;
                case UpgradeClawGuideStep.UnlockChip:
                    var panelGuide = Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    // Chip 0's world position is turned into screen space with the main camera,
                    // and its rect size gives the highlight area; chip 0 must already exist in
                    // m_dictChipItem.
                    Vector2 chipTranPos = Camera.main.WorldToScreenPoint(m_dictChipItem[0].GetTrans().position);
                    var rect = m_dictChipItem[0].GetTrans().transform.GetComponent<RectTransform>();
                    panelGuide.SetGuideInfo(new Vector4(chipTranPos.x, chipTranPos.y, rect.rect.width, rect.rect.height), GlobalGuidePanel.FingerType.Click, true);
                    break;
            }
        }
        private void CheckGuideRegist()
        {
            // Registers only for the claw upgrade guide; other guide types leave the panel
            // unregistered.
            m_guideType = PlayerGuide.Instance.GetCurGuideType();
            switch (m_guideType)
            {
                case GuideType.UpgradeClawGuide: PlayerGuide.Instance.Regist<UpgradeClawGuideStep>(this); break;
                default: break;
            }
        }

        /// <summary>
        /// Uses the type stored at show time, so registration and deregistration stay paired.
        /// </summary>
        private void CheckGuideDeregist()
        {
            switch (m_guideType)
            {
                case GuideType.UpgradeClawGuide: PlayerGuide.Instance.Deregist<UpgradeClawGuideStep>(this); break;
                default: break;
            }
        }
        #endregion

        /// <summary>
        /// Finds the UI parts by fixed hierarchy paths, wires the buttons and loads the chip
        /// sprites and claw prefabs; claw models are not created here but on demand in RefreshPage.
        /// </summary>
        public override void Init()
        {
            base.Init();
            m_closeBtn = transform.Find("CloseBtn").GetComponent<Button>();
            m_frameRoot = transform.Find("Frame/Chip");
            m_closeBtn.onClick.AddListener(() =>
            {
                AudioManager.Instance.PlaySound(SoundType.Sound_Close);
                Singleton<UIControlManager>.Instance.RollBack(this);
            });
            m_enhanceBtn = transform.Find("EnhanceBtn").GetComponent<Button>();
            m_enhanceBtnImg = transform.Find("EnhanceBtn").GetComponent<Image>();
            m_clawName = transform.Find("Frame/ClawName").GetComponent<Text>();

            m_moveSpeedProgress = transform.Find("Frame/MoveSpeed/ProgressBG/Image").GetComponent<Image>();
            m_grabSpeedProgress = transform.Find("Frame/GrabSpeed/ProgressBG/Image").GetComponent<Image>();
            m_grabIntervalProgress = transform.Find("Frame/GrabInterval/ProgressBG/Image").GetComponent<Image>();
            m_chipLockedSprite = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "ChipLocked");
            m_chipToUnlockedSprite = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "ChipToUnlock");
            m_skillDesc = transform.Find("Frame/SpecialSkill/desc").GetComponent<Text>();

            m_leftBtn = transform.Find("Frame/LeftBtn").GetComponent<Button>();
            m_leftBtn.onClick.AddListener(() =>
            {
                AudioManager.Instance.PlaySound(SoundType.Sound_ButtonClick);
                PageTurn(true);
            });
            m_rightBtn = transform.Find("Frame/RightBtn").GetComponent<Button>();
            m_rightBtn.onClick.AddListener(() =>
            {
                AudioManager.Instance.PlaySound(SoundType.Sound_ButtonClick);
                PageTurn(false);
            });
            // Loads ClawPrefab0 through ClawPrefab5, one for each level index.
            m_dicClawPrefabs.Clear();
            for (int i = 0; i < m_iMaxClawLV; i++)
            {
                m_dicClawPrefabs[i] = Resources.Load<GameObject>("Prefabs/EnhanceClaw/ClawPrefab" + i);
            }

            m_iCurrentLV = 0;
            m_enhanceBtn.onClick.RemoveAllListeners();
            m_enhanceBtn.onClick.AddListener(() => {
                EhanceBtnClick();

            });
        }

        /// <summary>
        /// Moves one page left or right from the current level; the arrows are hidden at the ends,
        /// so the assert only catches an index of -1 or 6.
        /// </summary>
        private void PageTurn(bool isLeft)
        {
            int pages = 0;
            if (isLeft)
            {
                pages = -1;
            }
            else
            {
                pages = 1;
            }
            int index = m_iCurrentLV + pages;
            HDebug.Assert(index != -1 && index != m_iMaxClawLV, "TabNumError", true);
            SelectTab(index);
        }
        /// <summary>
        /// data[0] must be the starting level as a boxed int, or the cast fails.
        /// </summary>
        public override void BeforePanelShow(bool bRollback, params object[] data)
        {
            base.BeforePanelShow(bRollback, data);
            m_iCurrentLV = (int)data[0];

           
            SelectTab(m_iCurrentLV);
        }
        public override void OnPanelShow()
        {
            base.OnPanelShow();
            if (Singleton<TipsManager>.Instance.GetPopUpTipsState(MainPanel.PopUpTipsType.GetClawChip))
            {
                Singleton<TipsManager>.Instance.SetPopUpTips(MainPanel.PopUpTipsType.GetClawChip, false);
            }
            // Registration happens after the base show, so any guide step it triggers sees a panel
            // already set up by BeforePanelShow.
            CheckGuideRegist();
        }
        public override void OnPanelHide()
        {
            base.OnPanelHide();
            CheckGuideDeregist();
        }
        /// <summary>
        /// Sets the level, redraws, then shows only the arrows that lead to levels the player may
        /// view.
        /// </summary>
        private void SelectTab(int tab)
        {
            m_iCurrentLV = tab;
            RefreshPage();
            // The highest viewable level is one past the stored enhance level, capped at 5; with
            // an enhance level of 2, levels 0 to 3 can be browsed.
            int currentClawLv = (int)(Singleton<DataManager>.Instance.Get(ValueType.ClawsEnhanceLV) + 1);
            if (currentClawLv > m_iMaxClawLV - 1)
            {
                currentClawLv = m_iMaxClawLV - 1;
            }
            // A cap of 0 hides both arrows; otherwise level 0 shows only the right arrow, the cap
            // shows only the left, and levels in between show both.
            if (currentClawLv == 0)
            {
                m_leftBtn.gameObject.SetActive(false);
                m_rightBtn.gameObject.SetActive(false);
            }
            else if (tab == 0)
            {
                m_leftBtn.gameObject.SetActive(false);
                m_rightBtn.gameObject.SetActive(true);
            }
            else if (tab == currentClawLv)
            {
                m_leftBtn.gameObject.SetActive(true);
                m_rightBtn.gameObject.SetActive(false);
            }
            else
            {
                m_leftBtn.gameObject.SetActive(true);
                m_rightBtn.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Builds the level's claw model if needed, shows only that model, applies chip states
        /// while counting them, then sets the enhance button and the three stat bars from the claw
        /// config.
        /// </summary>
        public void RefreshPage()
        {
            int availableChipNum = 0;
            int lockedChipNum = 0;
            // 检查该等级勾爪是否已生成
            if (!m_dicClawTrans.ContainsKey(m_iCurrentLV))
            {
                // The model is parented to the chip frame and reset to the local origin at unit
                // scale so it sits where the layout expects.
                GameObject tempObj = GameObject.Instantiate(m_dicClawPrefabs[m_iCurrentLV]);
                tempObj.transform.SetParent(m_frameRoot);
                tempObj.transform.localPosition = Vector3.zero;
                tempObj.transform.localScale = Vector3.one;
                m_dicClawTrans[m_iCurrentLV] = tempObj.transform;
                // Level 0 has no chip slots; its model is shown without any ChipItem.
                if (m_iCurrentLV != 0)
                {
                    // The prefab's Image0 becomes the first chip and is cloned for the rest; with
                    // last ids 3 for level 0 and 8 for level 1, level 1 gets chips 4 to 8, which
                    // is Image0 plus four clones.
                    GameObject chipTemplate = m_dicClawTrans[m_iCurrentLV].Find("Chip/Image0").gameObject;
                    Transform chipRoot = m_dicClawTrans[m_iCurrentLV].Find("Chip");
                    int firstId = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[m_iCurrentLV - 1] + 1;
                    int lastId = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[m_iCurrentLV];
                    m_dictChipItem[firstId] = new ChipItem(chipTemplate.transform, this, m_chipLockedSprite, m_chipToUnlockedSprite, firstId);
                    for (int id = firstId + 1; id <= lastId; id++)
                    {
                        GameObject chipObj = GameObject.Instantiate(chipTemplate);
                        chipObj.transform.SetParent(chipRoot);
                        chipObj.transform.localScale = Vector3.one;
                        chipObj.transform.localPosition = Vector3.zero;
                        m_dictChipItem[id] = new ChipItem(chipObj.transform, this, m_chipLockedSprite, m_chipToUnlockedSprite, id);
                    }
                }
            }
            //隐藏多余chip; 对应传入的等级重新设置chip
            foreach (var i in m_dicClawTrans)
            {
                // Hides the models of all other levels that were built earlier, so only the
                // selected claw is visible.
                if (i.Key != m_iCurrentLV)
                {
                    i.Value.gameObject.SetActive(false);
                }
                else
                {
                    i.Value.gameObject.SetActive(true);
                }
            }

            // Uses the same id range as the creation step, so each chip looked up here has a
            // ChipItem; chips in the ToUnlock state are counted as neither locked nor unlocked.
            if (m_iCurrentLV != 0)
            {
                int startIndex = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[m_iCurrentLV - 1] + 1;
                int lastIndex = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[m_iCurrentLV];
                for (int i = startIndex; i <= lastIndex; i++)
                {
                    ChipState state = Singleton<EnhanceManager>.Instance.GetChipState(i);
                    m_dictChipItem[i].Set(state);
                    if (state == ChipState.Unlock)
                    {
                        availableChipNum++;
                    }
                    else if (state == ChipState.Locked)
                    {
                        lockedChipNum++;
                    }
                }
            }

            //强化按钮: 强化等级大于了选定勾爪等级/重置了/(chip量足+没强化过)开启按钮
            if (m_iCurrentLV > Singleton<DataManager>.Instance.Get(ValueType.ClawsEnhanceLV) + 1)
            {
                // A level more than one past the enhance level cannot be enhanced yet, so the
                // button is greyed and only tells the player to enhance the level before it.
                m_enhanceBtn.gameObject.SetActive(true);
                m_enhanceBtnImg.color = Color.grey;
                m_enhanceBtnFunc = enhanceBtnFunc.toEnhance;
            }
            else if (m_iCurrentLV < Singleton<DataManager>.Instance.Get(ValueType.ClawsEnhanceLV) + 1) // 若强化等级小于勾爪等级
            {
                // Levels at or below the enhance level are already enhanced, so the button is
                // hidden.
                m_enhanceBtn.gameObject.SetActive(false);
            }
            else if (availableChipNum == Singleton<JsonConfigManager>.Instance.ClawsDic[m_iCurrentLV].chipNum)
            {
                // For the next level, the button works only when the number of unlocked chips
                // equals the level's configured chipNum.
                m_enhanceBtn.gameObject.SetActive(true);
                m_enhanceBtnImg.color = Color.white;
                m_enhanceBtnFunc = enhanceBtnFunc.Enough;
            }
            else if (lockedChipNum == 0)
            {
                // No locked chips are left but not all are unlocked, so some are waiting in
                // ToUnlock; the button is white but asks the player to unlock them first.
                m_enhanceBtn.gameObject.SetActive(true);
                m_enhanceBtnImg.color = Color.white;
                m_enhanceBtnFunc = enhanceBtnFunc.toUnlock;
            }
            else
            {//若count数量不足, 显示灰按钮
                // Some chips are still locked, so the button is greyed and says there are not
                // enough chips.
                m_enhanceBtn.gameObject.SetActive(true);
                m_enhanceBtnImg.color = Color.grey;
                m_enhanceBtnFunc = enhanceBtnFunc.toCollect;
            }

            // Claw Enhancement value maintained by json

            ClawsEnhanceItem curItem = Singleton<JsonConfigManager>.Instance.ClawsDic[m_iCurrentLV];
            // Bars are scaled against the last level's values, so the top claw fills every bar.
            ClawsEnhanceItem maxLevelItem = Singleton<JsonConfigManager>.Instance.ClawsDic[m_iMaxClawLV - 1];

            // Set currentShow claw state
            m_clawName.text = curItem.clawName;

            m_skillDesc.text = curItem.description;

            // Refresh progress bar
            float enhanceNum = (float)curItem.moveSpeed;
            float maxNum = (float)maxLevelItem.moveSpeed;
            // With a move speed of 3 against a top value of 6, the bar fills to 0.5.
            float fillAmount = enhanceNum / maxNum;
            m_moveSpeedProgress.fillAmount = fillAmount;

            enhanceNum = (float)curItem.grabSpeed;
            maxNum = (float)maxLevelItem.grabSpeed;
            fillAmount = enhanceNum / maxNum;
            m_grabSpeedProgress.fillAmount = fillAmount;

            double enhanceNum_time = curItem.grabInterval;
            double maxNum_time = maxLevelItem.grabInterval;
            // 间隔时间的多少与最大时间成反比
            float fillAmount_time = (float)((s_fMaxGrabInterval - enhanceNum_time) / (s_fMaxGrabInterval - maxNum_time));
            // The interval bar is inverted: with the 1.75 baseline, a current interval of 1.25 and
            // a top interval of 0.75, it fills to 0.5 / 1.0 = 0.5.
            m_grabIntervalProgress.fillAmount = fillAmount_time;
        }

        #region Enhance Button show Sprite and text
        /// <summary>
        /// Actions for the enhance button as set by RefreshPage; only Enough actually enhances.
        /// </summary>
        private enum enhanceBtnFunc
        {
            toEnhance = 0,
            toUnlock = 1,
            toCollect = 2,
            Enough = 3,
        }
        #endregion

        /// <summary>
        /// Runs the action chosen at the last refresh; every action except Enough only shows a tip
        /// and plays the fail sound.
        /// </summary>
        private void EhanceBtnClick()
        {
            switch (m_enhanceBtnFunc)
            {
                case enhanceBtnFunc.Enough:
                    AudioManager.Instance.PlaySound(SoundType.Sound_AllTaskReward);
                    Singleton<EnhanceManager>.Instance.Enhance(m_iCurrentLV);
                    // Reselects the same level after enhancing, because the enhance level has
                    // changed and so have the arrows, the button state and the highest viewable
                    // level.
                    SelectTab(m_iCurrentLV);
                    break;
                case enhanceBtnFunc.toUnlock:
                    MessageUtil.ShowMessageTip("请激活拼图后再进行强化", 1f);
                    AudioManager.Instance.PlaySound(SoundType.Sound_ClickFail);
                    break;
                case enhanceBtnFunc.toEnhance:
                    MessageUtil.ShowMessageTip("请先强化前一级勾爪", 1f);
                    AudioManager.Instance.PlaySound(SoundType.Sound_ClickFail);
                    break;
                case enhanceBtnFunc.toCollect:
                    MessageUtil.ShowMessageTip("拼图不足", 1f);
                    AudioManager.Instance.PlaySound(SoundType.Sound_ClickFail);
                    break;
            }
        }

    }
}
