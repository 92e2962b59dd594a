/*
 * Offers the player a revive by video ad under a three-second countdown. SetInfo must be called
 * before each show to reset the count, the timer bar and the callbacks. Update then ticks once per
 * whole second of accumulated Time.deltaTime, shrinking the bar and the number. At zero it reports
 * a refused ad, rolls the panel back and runs the give-up callback.
 */
using SyviBex;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro
{
    public class RelivePanel : PanelBase
    {
        int m_iCount = 3;
        private Button m_ReliveBtn;                 // 1 复活按钮
        System.Action Relivecb;
        System.Action GiveUpcb;

        float m_ftime;
        private Text m_ftimeText;
        private RectTransform m_trans;

        public RelivePanel()
        {
            Init(PanelLayer.Foreground, PanelType.Relive, BannerAttr.DontNeed);
        }

        public override void Init()
        {
            base.Init();
            m_ReliveBtn = this.transform.Find("ReliveBtn").GetComponent<Button>();
            m_trans = this.transform.Find("TimerBar").GetComponent<RectTransform>();
            m_ftimeText = this.transform.Find("Timer").GetComponent<Text>();
            m_ReliveBtn.onClick.RemoveAllListeners();
            m_ReliveBtn.onClick.AddListener(() =>
            {
                // The revive callback and the rollback happen only in the ad completion callback.
                CommonMethod.ShowAds(VideoAdsType.ReLive, () =>
                {
                    if (Relivecb != null)
                        Relivecb();

                    Singleton<UIControlManager>.Instance.RollBack(this);
                });
            });
        }

        void Update()
        {
            m_ftime += Time.deltaTime;
            if (m_ftime > 1)
            {
                // Subtracting 1 instead of zeroing keeps the leftover time, so an accumulation of
                // 1.3 carries 0.3 into the next second.
                m_ftime -= 1;

                m_iCount--;
                if (m_iCount <= 0)
                {
                    Singleton<ReportManager>.Instance.Report(ReportType.ShowAdv, VideoAdsType.ReLive, AdvResult.UserRefused);  //用户取消
                    Singleton<UIControlManager>.Instance.RollBack(this);
                    if (GiveUpcb != null)
                        GiveUpcb();
                }

                // The bar is 120 wide per remaining second: 360 at 3, 240 at 2 and 0 at 0.
                m_trans.sizeDelta = new Vector2(120 * m_iCount, 80);
                m_ftimeText.text = m_iCount.ToString();
            }
        }

        public void SetInfo(System.Action relive, System.Action giveupcb)
        {
            m_ftime = 0;
            m_iCount = 3;
            m_trans.sizeDelta = new Vector2(120 * m_iCount, 80);
            m_ftimeText.text = m_iCount.ToString();
            Relivecb = relive;
            GiveUpcb = giveupcb;
        }
    }
}
