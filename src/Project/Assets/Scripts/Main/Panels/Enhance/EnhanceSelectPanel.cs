/*
 * Displays one row of claw levels, sized by the number of entries in the claws config. Each level
 * has a lamp, a claw button and a brand that shows chip progress toward the next level. Init looks
 * up every per-level child by an index-suffixed name. Each show runs RefreshPage, which first
 * settles the ad claw state and then, per level, calls SetLight, ClawItem.SetClawBtn and SetBrand,
 * all of which read that state. The ad button's callback grants the top level as an ad claw
 * through SetAdsClaw and redraws the page. While the upgrade-claw guide is current, the panel
 * registers for its steps on show and deregisters on hide, and it points the guide overlay at claw
 * 1, whose click advances that guide.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SyviBex;

namespace DaldeTro
{
    public class EnhanceSelectPanel : PanelBase, RalriDor.IGuideNotify<RalriDor.UpgradeClawGuideStep>
    {
        #region  GuideDeclare
        /// <summary>
        /// Captured on show, so that hide deregisters from the same guide even if the current guide
        /// has changed in between.
        /// </summary>
        RalriDor.GuideType m_guideType;

        #endregion
        #region  Declare
        Button    m_closeBtn;
        Sprite    m_lightingImg;
        Sprite    m_lightOffImg;
        Button    m_adsButton;
        Transform m_adsTryTrans;

        /// <summary>
        /// Parallel per-level lists filled by Init: index i in each list refers to claw level i.
        /// </summary>
        List<Image>       m_lightImgList           = new List<Image>();
        List<ClawItem>    m_clawItemList           = new List<ClawItem>();
        List<Transform>   m_brandTransList         = new List<Transform>();
        List<Transform>   m_brandRedPointList      = new List<Transform>();
        List<Text>        m_brandTxtList           = new List<Text>();

        /// <summary>
        /// Overwritten in Init with the number of entries in ClawsDic. Every per-level list and
        /// loop uses it as the level count, and the top level index is this value minus one.
        /// </summary>
        int m_iMaxClawLV = 6;

        /// <summary>
        /// WatchAD means IsTryClawAdsActive returned true, Using means a nonzero AdsClawLevel is in
        /// effect, and None means neither. RefreshPage sets the state, and SetLight, SetBrand and
        /// ClawItem read it.
        /// </summary>
        public enum AdsClawState
        {
            WatchAD,
            Using,
            None
        }
        AdsClawState m_eAdsClawState = AdsClawState.None;
        #endregion
        #region Property
        #endregion

        #region Init
        public EnhanceSelectPanel()
        {
            Init(PanelLayer.Foreground, PanelType.EnhanceSelect, BannerAttr.DontNeed);
        }

        public override void Init()
        {
            base.Init();

            // The level count comes from config, not from the prefab, so the prefab must hold at
            // least this many Light, Claw and Brand children. Otherwise Find returns null and
            // GetComponent throws.
            m_iMaxClawLV = Singleton<JsonConfigManager>.Instance.ClawsDic.Count;
            HDebug.Assert(m_iMaxClawLV > 0, "ClawsEnhance JSON ERROR");

            m_lightImgList.Clear();
            m_clawItemList.Clear();
            m_brandTransList.Clear();
            m_brandTxtList.Clear();

            for (int i = 0; i < m_iMaxClawLV; ++i)
            {
                // Children are matched by name with the index appended, e.g. Light/Light0,
                // Claw/Claw0 and Brand/Brand0/Text for level 0.
                m_lightImgList.Add(transform.Find("Light/Light" + i.ToString()).GetComponent<Image>());
                m_clawItemList.Add(new ClawItem(transform.Find("Claw/Claw" + i.ToString()), i));

                m_brandTransList.Add(transform.Find("Brand/Brand" + i.ToString()));
                m_brandTxtList.Add(transform.Find("Brand/Brand" + i.ToString() + "/Text").GetComponent<Text>());
                m_brandRedPointList.Add(transform.Find("Brand/Brand" + i.ToString()+"/RedPoint"));
                // Red points start hidden; SetBrand turns on only the next level's red point when
                // its chips need attention.
                m_brandRedPointList[i].gameObject.SetActive(false);
            }
            m_lightingImg = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "Lighting");
            m_lightOffImg = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "LightsOff");

            m_closeBtn = transform.Find("Close").GetComponent<Button>();
            // Listeners are removed before adding, so a repeated Init leaves a single handler on
            // the button.
            m_closeBtn.onClick.RemoveAllListeners();
            m_closeBtn.onClick.AddListener(() => {
                MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_Close);
                Singleton<UIControlManager>.Instance.RollBack(this);
            });

            m_adsButton = transform.Find("AdsButton").GetComponent<Button>();
            m_adsButton.onClick.RemoveAllListeners();
            m_adsButton.onClick.AddListener(() => {
                // The ad claw is granted only inside the callback handed to ShowAds, never by the
                // click itself.
                CommonMethod.ShowAds(VideoAdsType.MaxLevelClaw, () => {
                    SetAdsClaw();
                });
            });
            m_adsTryTrans = transform.Find("AdsBrand");
        }


        public override void OnPanelShow()
        {
            base.OnPanelShow();
            RefreshPage();
            CheckGuideRegist();
        }
        public override void OnPanelHide()
        {
            base.OnPanelHide();
            CheckGuideDeregist();
        }
        #endregion  

        #region  Logic

        /// <summary>
        /// Sets the ad claw to the top level index, e.g. 5 when the config has 6 levels. It then
        /// redraws the main panel's tip and this page, and notifies EnhanceManager.
        /// </summary>
        void SetAdsClaw()
        {
            MonoSingleton<DollManager>.Instance.AdsClawLevel = m_iMaxClawLV-1;
            Singleton<UIControlManager>.Instance.GetPanel<MainPanel>(PanelType.Main).RefreshAdsClawTips();
            RefreshPage();
            Singleton<EnhanceManager>.Instance.ClawLevelChanged();
        }
        /// <summary>
        /// The state must be decided before the loop, because all three per-level setters read
        /// m_eAdsClawState. An AdsClawLevel of 0 counts as no ad claw.
        /// </summary>
        void RefreshPage()
        {
            int curClawLevel   = (int)Singleton<DataManager>.Instance.Get(ValueType.ClawsEnhanceLV);
            int adsClawLevel   = MonoSingleton<DollManager>.Instance.AdsClawLevel;
            if (Singleton<EnhanceManager>.Instance.IsTryClawAdsActive())
            {
                m_adsButton.gameObject.SetActive(true);
                m_adsTryTrans.gameObject.SetActive(false);
                m_eAdsClawState = AdsClawState.WatchAD;
            }
            else
            {
                m_adsButton.gameObject.SetActive(false);
                if (adsClawLevel == 0)
                {
                    m_adsTryTrans.gameObject.SetActive(false);
                    m_eAdsClawState = AdsClawState.None;
                }
                else
                {
                    m_adsTryTrans.gameObject.SetActive(true);
                    m_eAdsClawState = AdsClawState.Using;
                }
            }

            for (int i = 0; i < m_iMaxClawLV; ++i)
            {
                SetLight(i, curClawLevel, adsClawLevel);
                m_clawItemList[i].SetClawBtn(curClawLevel, m_eAdsClawState, adsClawLevel);
                SetBrand(i, curClawLevel, adsClawLevel);
            }
        }

        /// <summary>
        /// Exactly one lamp is lit: the enhance level, or the ad claw level while Using. E.g.
        /// enhance level 2, ad level 5 and Using lights lamp 5 and turns lamps 0 to 4 off.
        /// </summary>
        void SetLight(int level, int currentLevel, int adsClawLevel)
        {
            int curLevel = currentLevel;
            if (m_eAdsClawState == AdsClawState.Using)
            {
                curLevel = adsClawLevel;
            }
            if (level == curLevel)
                m_lightImgList[level].sprite = m_lightingImg;
            else
                m_lightImgList[level].sprite = m_lightOffImg;
        }

        void SetBrand(int level, int currentLevel, int adsClawLevel)
        {
            // Only the next level, currentLevel + 1, passes this test, so with currentLevel 2 only
            // brand 3 can show. The loop stops at m_iMaxClawLV - 1, so the else branch never runs
            // when currentLevel is already the top level.
            if (level <= currentLevel || level > (currentLevel + 1))
                m_brandTransList[level].gameObject.SetActive(false);
            else
            {
                if (m_eAdsClawState == AdsClawState.None) //正常情况brand都显示
                    m_brandTransList[level].gameObject.SetActive(true);
                else
                {
                    // While an ad claw is offered or in use, the top level's brand stays hidden,
                    // but its red point and text are still updated below.
                    if (level != (m_iMaxClawLV-1))
                        m_brandTransList[level].gameObject.SetActive(true);
                    else
                        m_brandTransList[level].gameObject.SetActive(false);
                }
                int unlockCount = 0;
                int toUnlockCount = 0;
                bool isNeedTipActive = false;

                // The next level's chips are the IDs after the current level's last chip ID, up to
                // the next level's last chip ID. E.g. last IDs 10 and 15 give chips 11 to 15.
                int clawStageMax = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[currentLevel];
                int clawNextStageMax = Singleton<JsonConfigManager>.Instance.m_clawsChipLVLastID[currentLevel + 1];
                for (int chipID = clawStageMax + 1; chipID <= clawNextStageMax; chipID++)
                {
                    ChipState state = Singleton<EnhanceManager>.Instance.GetChipState(chipID);
                    if (state == ChipState.Unlock)
                        unlockCount++;
                    else if (state == ChipState.ToUnlock)
                        toUnlockCount++;
                }
                // The red point shows when any chip is ToUnlock or when the unlocked count equals
                // the next level's chipNum. E.g. chipNum 5 with 3 chips unlocked and 1 ToUnlock
                // shows it, and the text reads 3/5.
                if (toUnlockCount > 0 || unlockCount == Singleton<JsonConfigManager>.Instance.ClawsDic[currentLevel + 1].chipNum)
                    isNeedTipActive = true;

                m_brandRedPointList[level].gameObject.SetActive(isNeedTipActive);
                m_brandTxtList[level].text = unlockCount.ToString() + "/" + Singleton<JsonConfigManager>.Instance.ClawsDic[currentLevel + 1].chipNum.ToString();
            }
        }

        #endregion
        #region  Event
        #endregion

        #region  GuideRegist
        /// <summary>
        /// Only UpgradeClawGuide leads to registration; any other guide type falls through the
        /// switch and does nothing.
        /// </summary>
        void CheckGuideRegist()
        {
            m_guideType = Singleton<RalriDor.PlayerGuide>.Instance.GetCurGuideType();
            switch(m_guideType)
            {
                case RalriDor.GuideType.None:
                    break;
                case RalriDor.GuideType.UpgradeClawGuide:
                    Singleton<RalriDor.PlayerGuide>.Instance.Regist(this);
                    break;
            }
        }

        void CheckGuideDeregist()
        {
            switch (m_guideType)
            {
                case RalriDor.GuideType.None:
                    break;
                case RalriDor.GuideType.UpgradeClawGuide:
                    Singleton<RalriDor.PlayerGuide>.Instance.Deregist(this);
                    break;
            }
        }

        /// <summary>
        /// On the ClickEnhancClaw step, opens the guide overlay over claw index 1, which is the
        /// item whose click reports this step in ClawItem.OnButtonClick. The world position goes
        /// through Camera.main to screen pixels, and z is dropped in the Vector2. The item's rect
        /// width and height become the Vector4's z and w.
        /// </summary>
        void RalriDor.IGuideNotify<RalriDor.UpgradeClawGuideStep>.NotifyStep(RalriDor.UpgradeClawGuideStep cur)
        {
            switch(cur)
            {
                case RalriDor.UpgradeClawGuideStep.ClickEnhancClaw:
                    GlobalGuidePanel panel=Singleton<UIControlManager>.Instance.JumpToPanel<GlobalGuidePanel>(PanelType.GlobalGuide);
                    Vector2 vec2 = Camera.main.WorldToScreenPoint(m_clawItemList[1].GetTrans().position);
                    RectTransform rect = m_clawItemList[1].GetTrans().transform.GetComponent<RectTransform>();
                    panel.SetGuideInfo(new Vector4(vec2.x, vec2.y, rect.rect.width, rect.rect.height), GlobalGuidePanel.FingerType.Click);
                    panel.HideTextInfo();
                    break;
            }
        }
        #endregion

        #region 子控件
        /// <summary>
        /// Represents one claw level's button. It toggles the unlocked and locked children and
        /// decides whether a click opens the enhance panel for its level.
        /// </summary>
        class ClawItem
        {
            enum ButtonState
            {
                OpenPanel,
                None,
            }
            int m_iLevel;
            Transform m_unlocked;
            Transform m_locked;
            Button m_button;
            Transform m_trans;
            /// <summary>
            /// Starts as None, so a click before the first SetClawBtn does nothing.
            /// </summary>
            ButtonState m_eButtonState = ButtonState.None;
            public ClawItem(Transform trans, int level)
            {
                m_iLevel = level;
                m_trans = trans;
                m_unlocked = trans.Find("unlocked");
                m_locked = trans.Find("locked");
                m_button = trans.GetComponent<Button>();
                m_button.onClick.RemoveAllListeners();
                m_button.onClick.AddListener(() => {
                    OnButtonClick();
                });
            }

            public Transform GetTrans()
            {
                return m_trans;
            }
            public void SetClawBtn(int enhanceLevel, AdsClawState adsClawState, int adsClawLevel)
            {

                // The current level and the one after it are shown unlocked and clickable. E.g.
                // enhanceLevel 2 unlocks 0 to 3 and locks 4 and 5.
                if (m_iLevel <= enhanceLevel + 1)
                {
                    m_unlocked.gameObject.SetActive(true);
                    m_locked.gameObject.SetActive(false);
                    m_eButtonState = ButtonState.OpenPanel;
                }
                else
                {
                    m_unlocked.gameObject.SetActive(false);
                    m_locked.gameObject.SetActive(true);
                    m_eButtonState = ButtonState.None;
                }

                // The ad claw level overrides this when it lies beyond the normal reach: it shows
                // unlocked only while Using, locked otherwise, and is never clickable. E.g.
                // enhanceLevel 2, ad level 5 and Using makes item 5 look unlocked, yet its clicks
                // are ignored.
                if(m_iLevel == adsClawLevel && adsClawLevel> enhanceLevel+1)
                {
                    if (adsClawState==AdsClawState.Using)
                    {
                        m_unlocked.gameObject.SetActive(true);
                        m_locked.gameObject.SetActive(false);
                    }
                    else
                    {
                        m_unlocked.gameObject.SetActive(false);
                        m_locked.gameObject.SetActive(true);
                    }
                    m_eButtonState = ButtonState.None;
                }
            }
            void OnButtonClick()
            {
                switch (m_eButtonState)
                {
                    case ButtonState.OpenPanel:
                        Singleton<UIControlManager>.Instance.JumpToPanel(PanelType.Enhance, m_iLevel);
                        // Clicking level 1 reports the ClickEnhancClaw step, matching the claw
                        // that the guide overlay highlights.
                        if (m_iLevel == 1)
                        {
                            Singleton<RalriDor.PlayerGuide>.Instance.Step(RalriDor.GuideType.UpgradeClawGuide, RalriDor.UpgradeClawGuideStep.ClickEnhancClaw);
                        }
                        MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_ButtonClick);
                        break;
                    case ButtonState.None:
                        break;
                }
            }
        }
        #endregion
    }
}
