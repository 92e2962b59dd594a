/*
 * Shows a claw level as a reward offer and lets the player either take it by watching a video ad
 * or turn it down. The caller fills the panel through SetInfo, which stores a level and two
 * callbacks and builds the claw picture from component sprites. Init must run first, because
 * SetInfo writes to the Text and Image fields that Init looks up. The double button, OnADEnd and
 * the normal button each run one of the stored callbacks and then roll this panel back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro
{
    public class NewClawPanel : PanelBase
    {
        private int m_iClawLV;
        private Text m_clawImgLV;
        private Button m_doubleRewardBtn;
        private Button m_normalRewardBtn;

        System.Action m_getNewClawCB = null;            // 獲得一個帥氣的新爪子的回調
        System.Action m_giveUpCB = null;                // 開箱失敗的回調

        private Image m_leftHandImg;
        private Image m_rightHandImg;
        private Image m_behindImg;
        private Image m_mouthImg;
        private Image m_frontImg;

        public NewClawPanel()
        {
            Init(PanelLayer.Foreground, PanelType.NewClaw, BannerAttr.DontNeed);
        }

        public override void Init()
        {
            base.Init();
            m_clawImgLV = transform.Find("calwImg/Text").GetComponent<Text>();
            m_doubleRewardBtn = transform.Find("Button/DoubleRewardBtn").GetComponent<Button>();
            // Listeners are cleared first, so running Init again leaves one handler per button
            // instead of stacking them.
            m_doubleRewardBtn.onClick.RemoveAllListeners();
            m_doubleRewardBtn.onClick.AddListener(() =>
            {
                // The success callback and the rollback run only inside the ShowAds completion
                // callback, so the click itself grants nothing.
                CommonMethod.ShowAds(VideoAdsType.CriticalClaw, () =>
                {
                    if (null != m_getNewClawCB)
                    {
                        m_getNewClawCB();
                    }
                    Singleton<UIControlManager>.Instance.RollBack(this);
                });
            });
            m_normalRewardBtn = transform.Find("Button/NormalRewardBtn").GetComponent<Button>();
            m_normalRewardBtn.onClick.RemoveAllListeners();
            m_normalRewardBtn.onClick.AddListener(() =>
            {
                // 算广告用户取消率
                Singleton<ReportManager>.Instance.Report(ReportType.ShowAdv, VideoAdsType.CriticalClaw, AdvResult.UserRefused);
                // Unlike the double button, this path shows no ad. It runs the give-up callback
                // straight away and then rolls the panel back.
                if (null != m_giveUpCB)
                {
                    m_giveUpCB();
                }
                Singleton<UIControlManager>.Instance.RollBack(this);
            });

            m_leftHandImg = transform.Find("calwImg/leftClaw").GetComponent<Image>();
            m_rightHandImg = transform.Find("calwImg/rightClaw").GetComponent<Image>();
            m_behindImg = transform.Find("calwImg/behind").GetComponent<Image>();
            m_mouthImg = transform.Find("calwImg/mouth").GetComponent<Image>();
            m_frontImg = transform.Find("calwImg/front").GetComponent<Image>();
        }

        /// <summary>
        /// Repeats the double button's ad completion steps: it runs the success callback if one is
        /// set, then rolls this panel back.
        /// </summary>
        public void OnADEnd()
        {
            if (null != m_getNewClawCB)
            {
                m_getNewClawCB();
            }
            Singleton<UIControlManager>.Instance.RollBack(this);
        }

        public void SetInfo(int level, System.Action success, System.Action failed)
        {
            m_iClawLV = level;
            m_getNewClawCB = success;
            m_giveUpCB = failed;

            m_clawImgLV.text = m_iClawLV.ToString();

            // Both hand images use the highest claw level rather than the given level, so they
            // show the complete claw sprite. The behind, mouth and front images follow the given
            // level.
            int maxLevel = CommonMethod.GetMaxLevelClaw();
            SetImage(m_leftHandImg, CommonMethod.ClawComponet.CompleteClaw, maxLevel);
            SetImage(m_rightHandImg, CommonMethod.ClawComponet.CompleteClaw, maxLevel);
            SetImage(m_behindImg, CommonMethod.ClawComponet.Behind, m_iClawLV);
            SetImage(m_mouthImg, CommonMethod.ClawComponet.Mouth, m_iClawLV);
            SetImage(m_frontImg, CommonMethod.ClawComponet.Front, m_iClawLV);

            // Only the two hand images are resized to their sprite's native size. The other three
            // keep their laid-out size.
            m_leftHandImg.SetNativeSize();
            m_rightHandImg.SetNativeSize();
        }

        /// <summary>
        /// A missing sprite hides the image instead of leaving the previous level's sprite visible.
        /// </summary>
        private void SetImage(Image image, CommonMethod.ClawComponet position, int level)
        {
            Sprite sprite = CommonMethod.GetComponentSprite(position, level);
            if (sprite != null)
            {
                image.enabled = true;
                image.sprite = sprite;
            }
            else
            {
                image.enabled = false;
            }
        }
    }
}
