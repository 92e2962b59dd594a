/*
 * Lets the player top up power in two ways: paying diamonds for a fixed bundle, or watching a
 * video ad for a smaller grant capped by a daily counter. Init looks up the child controls and
 * wires the buttons. OnPanelShow rereads the remaining ad count, which decides whether the ad
 * button is enabled and tinted. It also hides the banner panel's buttons until OnPanelHide turns
 * them back on. Both purchase paths add power, report the gain, spawn fly text at a position read
 * from the scene, and roll the panel back.
 */
using SyviBex;
using RalriDor;
using LitJson;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro
{
    /// <summary>
    /// Registered on the Foreground layer with a banner. Every control is found by child path in
    /// Init, so renaming a child in the prefab makes Find return null and the GetComponent call
    /// after it throw.
    /// </summary>
    public class BuyResourcePanel : PanelBase
    {
        //按钮
        private Button m_closeBtn = null;
        private Button m_buyPowerBtn = null;
        private Button m_watchADBtn = null;
        private Image  m_watchADBtnImg = null;
        private Image  m_videoImg = null;
        private Image  m_getImg = null;

        //文本
        private Text   m_powerPricesTxt = null;
        private Text   m_remainingADTimesTxt = null;

        //变量定义
        private static int   s_iPowerPrices = 30;       //购买体力价格
        /// <summary>
        /// Prices and amounts are static and shared by every instance. With these values, 30
        /// diamonds buy 20 power and one ad gives 5.
        /// </summary>
        private static int   s_iBuyPowerNum = 20;       //购买体力数量
        private static int   s_iRewardPowerNum = 5;     //看广告获得体力数
        /// <summary>
        /// World position taken from the GetPowerFlyTxtPos child in Init; both reward paths spawn
        /// their fly text here.
        /// </summary>
        private Vector3 m_getPowerFlyTxtPos = Vector3.zero;
        /// <summary>
        /// Set by UpdateTimes. WatchADBtnClick does nothing unless this is WatchAD, so the reward
        /// is guarded here as well as by the button's interactable flag.
        /// </summary>
        private WatchADBtnState  m_eWatchADBtnState = WatchADBtnState.None;

        //看广告按钮状态
        private enum  WatchADBtnState
        {
            WatchAD = 0,//已解锁
            None    = 1,//未解锁
        }

        //初始化面板
        public BuyResourcePanel()
        {
            // Passes layer, panel type and banner need to the base class; no controls are looked
            // up until Init runs.
            Init(PanelLayer.Foreground, PanelType.BuyResource, BannerAttr.Need);
        }

        //覆盖父类方法
        public override void Init()
        {
            base.Init();

            m_closeBtn = transform.Find("Close").GetComponent<Button>();
            // Clearing listeners before adding keeps a single handler on each button if Init runs
            // more than once.
            m_closeBtn.onClick.RemoveAllListeners();
            m_closeBtn.onClick.AddListener(() =>
            {
                MonoSingleton<AudioManager>.Instance.PlaySound (SoundType.Sound_Close);
                ClosePanel();
            });

            //购买体力按钮
            m_buyPowerBtn = transform.Find("Frame/BuyPower20").GetComponent<Button>();
            m_buyPowerBtn.onClick.RemoveAllListeners();
            m_buyPowerBtn.onClick.AddListener(() =>
            {
                CheckDiamond();
            });

            //广告按钮
            m_watchADBtn = transform.Find("Frame/WatchAD").GetComponent<Button>();
            m_watchADBtn.onClick.RemoveAllListeners();
            m_watchADBtn.onClick.AddListener(() =>
            {
                WatchADBtnClick();
            });

            //变灰图片
            m_watchADBtnImg = transform.Find("Frame/WatchAD").GetComponent<Image>();
            m_videoImg = transform.Find("Frame/WatchAD/Image").GetComponent<Image>();
            m_getImg = transform.Find("Frame/WatchAD/get").GetComponent<Image>();

            m_powerPricesTxt = transform.Find("Frame/BuyPower20/Text").GetComponent<Text>();
            // The price label is written once here; with a price of 30 it reads x30.
            m_powerPricesTxt.text = "x" + s_iPowerPrices.ToString();

            m_remainingADTimesTxt = transform.Find("Frame/RemainingTimes").GetComponent<Text>();

            // The position is read once at Init, so moving this child later does not move where
            // fly text appears.
            m_getPowerFlyTxtPos = transform.Find("GetPowerFlyTxtPos").position;
        }

        //覆盖父类方法
        public override void OnPanelShow()
        {
            base.OnPanelShow();

            // Refreshed on every show because the daily ad count can change between openings.
            UpdateTimes();

            // Hides the banner's buttons while this panel is up; OnPanelHide re-enables them, so
            // the two overrides must stay paired.
            Singleton<UIControlManager>.Instance.GetPanel<BannerPanel>(PanelType.Banner, true).SetBtnActive(false);
        }

        //覆盖父类方法
        public override void OnPanelHide()
        {
            base.OnPanelHide();

            Singleton<UIControlManager>.Instance.GetPanel<BannerPanel>(PanelType.Banner, true).SetBtnActive(true);
        }


        //广告次数更新
        private void UpdateTimes()
        {
            // Reads today's remaining ad grants and casts them to int. For example, 3 shows "3"
            // and enables the button, while 0 shows "0" and disables and greys it.
            int enableWatchCount = (int)Singleton<TimeDataManager>.Instance.GetDailyData(ValueType.GetPowerByADTimes);
            // 剩余次数
            m_remainingADTimesTxt.text = enableWatchCount.ToString();

            if (enableWatchCount > 0)
            {
                m_eWatchADBtnState = WatchADBtnState.WatchAD;

                m_watchADBtn.interactable = true;
                m_watchADBtnImg.color = Color.white;
                m_videoImg.color = Color.white;
                m_getImg.color = Color.white;
            }
            else
            {
                m_eWatchADBtnState = WatchADBtnState.None;

                m_watchADBtn.interactable = false;
                m_watchADBtnImg.color = Color.grey;
                m_videoImg.color = Color.grey;
                m_getImg.color = Color.grey;
            }
        }


        //关闭面板
        private void ClosePanel()
        {
            // The close button and both purchase paths all close the panel through
            // UIControlManager.RollBack.
            Singleton<UIControlManager>.Instance.RollBack(this);
        }

        //检查钻石
        private void CheckDiamond()
        {
            // The check uses >=, so holding exactly 30 diamonds is enough.
            int haveDiamond = (int)Singleton<DataManager>.Instance.Get(ValueType.Diamond);
            if (haveDiamond >= s_iPowerPrices)
            {
                // Order here: add and report power, show fly text, deduct diamonds, play the
                // sound, then close.
                Singleton<DataManager>.Instance.AddValue(ValueType.Power, s_iBuyPowerNum);
                Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Power, new Amount<int>(s_iBuyPowerNum), GainFlag.Buy);
                MonoSingleton<GameFrameWork>.Instance.CreateUIFlyText(s_iBuyPowerNum, m_getPowerFlyTxtPos, MoneyType.Power);

                //扣除钻石数量
                Singleton<DataManager>.Instance.ReduceDiamond(s_iPowerPrices);

                MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_UseDiamond);

                //关闭界面
                ClosePanel();
            }
            else
            {
                // Not enough diamonds: nothing changes and the panel stays open, with a one-second
                // tip and the fail sound.
                MessageUtil.ShowMessageTip("钻石数量不足", 1.0f);

                MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_ClickFail);
            }
        }

        private void WatchADBtnClick()
        {
            switch (m_eWatchADBtnState)
            {
                case WatchADBtnState.WatchAD:
                    // The reward steps live in the callback handed to ShowAds. They take one from
                    // today's ad count, add 5 power, report it as an ad gain, show fly text and
                    // close. The count is reread on the next OnPanelShow.
                    CommonMethod.ShowAds(VideoAdsType.FreePower, ()=> 
                    {
                        Singleton<TimeDataManager>.Instance.ReduceDailyData(ValueType.GetPowerByADTimes, 1);
                        Singleton<DataManager>.Instance.AddValue(ValueType.Power, s_iRewardPowerNum);
                        Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Power, new Amount<int>(s_iRewardPowerNum), GainFlag.Adv);
                        MonoSingleton<GameFrameWork>.Instance.CreateUIFlyText(s_iRewardPowerNum, m_getPowerFlyTxtPos, MoneyType.Power);
                        ClosePanel();
                    });
                    break;
                default:break;
            }
        }
    }
}
