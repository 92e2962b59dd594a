/*
 * Shows the claw-unlock reward popup: the new level, an attack multiplier, a diamond reward of
 * level × 5, and a claw picture built from part sprites. Init must run before SetInfo, because
 * Init looks up every Text, Button and Image child by path and wires the buttons. The ad button
 * plays an UnlockClaw video; in its callback it adds, reports and animates the diamonds, then
 * rolls the panel back. The other button only reports the refusal and rolls back.
 */
using UnityEngine;
using UnityEngine.UI;
using SyviBex;

namespace DaldeTro
{
    public class UnlockRewardPanel : PanelBase
    {
        /// <summary>
        /// Set by SetInfo and read inside the ad callback when that callback fires, so the amount
        /// granted follows the most recent SetInfo.
        /// </summary>
        int m_iClawLV = 0;
        Text m_clawImgLV;
        Text m_clawLV;
        Text m_mutiplyTxt;
        Text m_rewardNum;
        Text m_rewardNumTxt;
        Button m_doubleRewardBtn;
        Button m_normalRewardBtn;

        Image m_leftHandImg;
        Image m_rightHandImg;
        Image m_behindImg;
        Image m_mouthImg;
        Image m_frontImg;

        Vector3 m_flyTextPos = new Vector3(0, -2.6f, 1);

        /// <summary>
        /// Records the Foreground layer, the UnlockReward type and the DontNeed banner, with
        /// sub-panels shown.
        /// </summary>
        public UnlockRewardPanel()
        {
            Init(PanelLayer.Foreground, PanelType.UnlockReward, BannerAttr.DontNeed);
        }

        public override void Init()
        {
            base.Init();
            m_clawImgLV = transform.Find("calwImg/Text").GetComponent<Text>();
            m_clawLV = transform.Find("Reward/LV").GetComponent<Text>();
            m_mutiplyTxt = transform.Find("Reward/Multiply").GetComponent<Text>();
            m_rewardNumTxt = transform.Find("Reward/RewardNumTxt").GetComponent<Text>();
            m_rewardNum = transform.Find("Reward/RewardNumTxt/RewardNum").GetComponent<Text>();

            m_doubleRewardBtn = transform.Find("Button/DoubleRewardBtn").GetComponent<Button>();
            // Listeners are cleared before adding, so running Init again does not stack handlers
            // that would grant the reward more than once.
            m_doubleRewardBtn.onClick.RemoveAllListeners();
            m_doubleRewardBtn.onClick.AddListener(() =>
            {
                // Granting, reporting, the fly text and closing all happen inside the ShowAds
                // callback. The reward is level × 5 diamonds, so level 4 grants 20.
                DaldeTro.CommonMethod.ShowAds(VideoAdsType.UnlockClaw, () =>
                {
                    Singleton<DataManager>.Instance.AddDiamond(m_iClawLV * 5);
                    Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Diamond, new Amount<int>(m_iClawLV * 5), GainFlag.Adv);
                    MonoSingleton<GameFrameWork>.Instance.CreateFlyText(m_iClawLV * 5, m_flyTextPos, MoneyType.Diamond);
                    Singleton<UIControlManager>.Instance.RollBack(this);
                });
            });

            m_normalRewardBtn = transform.Find("Button/NormalRewardBtn").GetComponent<Button>();
            m_normalRewardBtn.onClick.RemoveAllListeners();
            m_normalRewardBtn.onClick.AddListener(() =>
            {
                Singleton<ReportManager>.Instance.Report(ReportType.ShowAdv, VideoAdsType.UnlockClaw, AdvResult.UserRefused);
                Singleton<UIControlManager>.Instance.RollBack(this);
            });

            m_leftHandImg = transform.Find("calwImg/leftClaw").GetComponent<Image>();
            m_rightHandImg = transform.Find("calwImg/rightClaw").GetComponent<Image>();
            m_behindImg = transform.Find("calwImg/behind").GetComponent<Image>();
            m_mouthImg = transform.Find("calwImg/mouth").GetComponent<Image>();
            m_frontImg = transform.Find("calwImg/front").GetComponent<Image>();
        }

        public void SetInfo(int level)
        {
            m_iClawLV = level;
            m_clawImgLV.text = m_iClawLV.ToString();
            m_clawLV.text = m_iClawLV.ToString();

            // Scales the base attack by BigValue.EnhancePow(2, level) and prints it as an integer
            // string.
            BigValue val = CommonValues.s_iBaseAttak * BigValue.EnhancePow(2, level);        //铁爪倍率
            m_mutiplyTxt.text = val.ToIntString(false);

            // Both labels show the same level × 5 figure that the ad callback grants.
            m_rewardNumTxt.text = (m_iClawLV * 5).ToString();
            m_rewardNum.text = (m_iClawLV * 5).ToString();
            //音效
            AudioManager.Instance.PlaySound(SoundType.Sound_UnlockClaw);

            //手爪组合
            var maxClawLv = CommonMethod.GetMaxLevelClaw();
            // The hands use the level from GetMaxLevelClaw, while the behind, mouth and front
            // parts use the level passed in.
            SetImage(m_leftHandImg, CommonMethod.ClawComponet.CompleteClaw, maxClawLv);
            SetImage(m_rightHandImg, CommonMethod.ClawComponet.CompleteClaw, maxClawLv);
            SetImage(m_behindImg, CommonMethod.ClawComponet.Behind, level);
            SetImage(m_mouthImg, CommonMethod.ClawComponet.Mouth, level);
            SetImage(m_frontImg, CommonMethod.ClawComponet.Front, level);
            // Only the two hand images are resized to their sprite's native size.
            m_leftHandImg.SetNativeSize();
            m_rightHandImg.SetNativeSize();
        }

        /// <summary>
        /// Disables the image when no sprite exists for that part and level, so a sprite from an
        /// earlier SetInfo is not left showing.
        /// </summary>
        void SetImage(Image image, CommonMethod.ClawComponet position, int level)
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
