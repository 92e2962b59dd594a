/*
 * Shows the offline earnings pop-up: the time since earnings were last collected and the amount
 * waiting, with a choice to take it as is or watch an ad for double. OnPanelShow fills the text
 * and starts a repeating 20-second timer that keeps it current. It also reads the fly-text
 * position from the main panel and hides the banner's buttons, which OnPanelHide restores. Both
 * collect paths show fly text and the gold effect, call CollectCatEarn with 1 or 2, remove the
 * timer and roll the panel back.
 */
using RalriDor;
using LitJson;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro
{
    //离线收益弹窗显示界面
    public class EarnPopUpPanel : PanelBase
    {
        //EarnPopUp
        private Transform m_earnPopUp = null;               //界面
        private Button    m_earnPopUpRewardBtn = null;      //奖励倍数领取
        private Button    m_earnPopUpCloseBtn = null;       //关闭
        private Text      m_earnPopUpTime = null;           //时间
        private Text      m_earnPopUpNum = null;            //金额
        private Text      m_earnPopUpNumTxt = null;      //金额
        //弹窗刷新界面参数
        private int       m_iRefreshPopUpTimerID = 0;       //计时器
        /// <summary>
        /// Read from MainPanel on each show, so coins fly from the point the main panel reports.
        /// </summary>
        private Vector3   m_flyTextPos = Vector3.zero;      //离线收益金钱飞行

        public EarnPopUpPanel()
        {
            Init(PanelLayer.Foreground, PanelType.EarnPopUp, BannerAttr.Need);
        }

        public override void Init()
        {
            base.Init();

            //EarnPopUp
            m_earnPopUp = transform.Find("EarnPopUp");
            m_earnPopUpRewardBtn = m_earnPopUp.Find("RewardBtn").GetComponent<Button>();
            m_earnPopUpRewardBtn.onClick.RemoveAllListeners();
            m_earnPopUpRewardBtn.onClick.AddListener(() =>
            {
                // The doubling happens in the callback handed to ShowAds. The shown amount is
                // twice CatEarn, read before CollectCatEarn(2) runs.
                CommonMethod.ShowAds(VideoAdsType.EnhanceDouble, () =>
                {
                    BigValue enhancedEarn = 2 * Singleton<DataManager>.Instance.Get(BigValueType.CatEarn);
                    MonoSingleton<GameFrameWork>.Instance.CreateUIFlyText("+" + enhancedEarn.ToIntString(), m_flyTextPos, MoneyType.Coin);
                    MonoSingleton<GameFrameWork>.Instance.FlyGoldEffect(m_flyTextPos, 0.5f);
                    Singleton<TimeDataManager>.Instance.CollectCatEarn(2);
                    ClosePanel();
                    InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iRefreshPopUpTimerID);
                });
            });

            //不用看广告
            m_earnPopUpCloseBtn = m_earnPopUp.Find("CloseBtn").GetComponent<Button>();
            m_earnPopUpCloseBtn.onClick.RemoveAllListeners();
            m_earnPopUpCloseBtn.onClick.AddListener(() =>
            {
                //埋点
                Singleton<ReportManager>.Instance.Report(ReportType.ShowAdv, VideoAdsType.EnhanceDouble, AdvResult.UserRefused);
                //按正常流程走
                MonoSingleton<GameFrameWork>.Instance.CreateUIFlyText("+" + Singleton<DataManager>.Instance.Get(BigValueType.CatEarn).ToIntString(), m_flyTextPos, MoneyType.Coin);
                // The fly text just above reads CatEarn before CollectCatEarn(1) below collects
                // it.
                MonoSingleton<GameFrameWork>.Instance.FlyGoldEffect(m_flyTextPos, 0.5f);
                Singleton<TimeDataManager>.Instance.CollectCatEarn(1);
                // Here the timer is removed before the rollback; in the ad path it is removed
                // after.
                InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iRefreshPopUpTimerID);
                ClosePanel();
            });

            m_earnPopUpTime = m_earnPopUp.Find("Time").GetComponent<Text>();
            m_earnPopUpNum = m_earnPopUp.Find("Earn").GetComponent<Text>();
            m_earnPopUpNumTxt = m_earnPopUp.Find("Earn/NumText").GetComponent<Text>();
        }

        public override void OnPanelShow()
        {
            base.OnPanelShow();
            RefreshEarnPopUp();

            // Refreshes the text every 20000 ms while the pop-up is open; the id is kept so the
            // collect handlers can remove the timer.
            m_iRefreshPopUpTimerID = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 20000, -1, (seq) =>
            {
                RefreshEarnPopUp();
            }, this);

            // Taken on every show, so a moved main panel is picked up the next time the pop-up
            // opens.
            m_flyTextPos = Singleton<UIControlManager>.Instance.GetPanel<MainPanel>(PanelType.Main, true).GetFlyTextPos();
            Singleton<UIControlManager>.Instance.GetPanel<BannerPanel>(PanelType.Banner, true).SetBtnActive(false);
        }

        public override void OnPanelHide()
        {
            base.OnPanelHide();
            Singleton<UIControlManager>.Instance.GetPanel<BannerPanel>(PanelType.Banner, true).SetBtnActive(true);
        }

        //刷新弹窗时间和金额
        private void RefreshEarnPopUp()
        {
            UInt32 minute = 0; UInt32 hour = 0;
            // Elapsed time since the last collection, truncated to whole minutes. For example,
            // 135.8 minutes gives hour 2 and minute 15, shown as 02:15.
            TimeSpan time_Disvalue = CommonMethod.GetUtcNow() - Singleton<DataManager>.Instance.m_catEarnLastGetTime;
            UInt32 minDisValue = (UInt32)time_Disvalue.TotalMinutes;

            minute = minDisValue % 60;
            hour = minDisValue / 60;

            // The amount label and its copy both show the CatEarn value, refreshed with the time
            // on each timer tick.
            m_earnPopUpNumTxt.text = Singleton<DataManager>.Instance.Get(BigValueType.CatEarn).ToIntString();
            m_earnPopUpNum.text = m_earnPopUpNumTxt.text;
            // Below 100 hours, hours are padded to two digits; from 100 up they print in full,
            // such as 123:05.
            if (hour < 100)
            {                    
                m_earnPopUpTime.text = hour.ToString().PadLeft(2, '0') + ":" + minute.ToString().PadLeft(2, '0');
            }
            else
            {                   
                m_earnPopUpTime.text = hour.ToString() + ":" + minute.ToString().PadLeft(2, '0');
            }
        }

        /// <summary>
        /// Both collect handlers close through UIControlManager.RollBack.
        /// </summary>
        private void ClosePanel()
        {
            //关闭UI
            Singleton<UIControlManager>.Instance.RollBack(this);
        }
    }
}
