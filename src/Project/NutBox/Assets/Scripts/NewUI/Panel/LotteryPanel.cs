/*
 * Runs a six-prize spinning wheel. A free spin, or an ad-gated spin once free spins are used up,
 * picks a random prize, animates the wheel to land in that prize's sector, then grants and shows
 * it. Refresh decides which button is live from the daily free and ad counters and records in
 * m_free which counter the next spin uses; ShowReward reduces that counter and calls Refresh
 * again. StartRoll only arms state that Update consumes each frame, and m_bIsRolling blocks
 * another spin and closing the panel until the animation ends. While the panel is shown, a
 * one-second timer keeps the reset countdown current.
 */
using SyviBex;
using RalriDor;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro
{
    public class LotteryPanel : PanelBase
    {

        private RectTransform m_lotterytrans;

        /// <summary>
        /// Length in seconds of the speed-up-then-slow phase; with m_fanglespeed at PI/4 the sine
        /// speed peaks at 2 seconds and returns to zero at 4.
        /// </summary>
        private const float m_fmaxtime = 4;
        /// <summary>
        /// Seconds left in the sine phase; Update switches to the linear stop once this reaches 0.5
        /// or less.
        /// </summary>
        private float m_ffastrotatetime;
        private float m_fanglespeed;
        private float m_ffinalrotatetime;
        /// <summary>
        /// Length of the linear stop phase; Update replaces the initial 2 before it is ever read.
        /// </summary>
        private float m_fmaxfinaltime = 2;

        /// <summary>
        /// Target z angle: the prize sector's angle plus one extra turn, which the stop phase aims
        /// to reach.
        /// </summary>
        private float m_fendangle;

        /// <summary>
        /// Sectors of the wheel; Count serves only as the exclusive upper bound of the random pick
        /// in StartRoll.
        /// </summary>
        private enum RewardType
        {
            SmallGold = 0,
            BigGold = 1,
            SmallDiamond = 2,
            BigDiamond = 3,
            Power = 4,
            ExtraGold = 5,
            Count,
        }

        private Button m_btn;
        private Button m_btn2;
        private Image m_btn2Img;
        private Image m_btn2videoImg;

        private RewardType m_rewardItem;
        
        //奖励展示
        private Transform m_rewardPanel;
        private Image m_rewardIcon;
        private Text m_text;
        private Button m_confirmBtn;

        /// <summary>
        /// True when the next spin uses a free count rather than an ad count; Refresh sets it and
        /// ShowReward reads it.
        /// </summary>
        private bool m_free;

        private Transform m_leftTime;
        private Text m_leftText;

        /// <summary>
        /// Set by StartRoll and cleared when the stop phase ends; meanwhile it blocks new spins,
        /// the ad button and Close.
        /// </summary>
        private bool m_bIsRolling;

        private Text m_nextDayText;

        /// <summary>
        /// Id of the repeating countdown timer, kept so it can be removed on show and on hide.
        /// </summary>
        private int m_iRefreshTimerID;

        public LotteryPanel()
        {
            Init(PanelLayer.Foreground, PanelType.Lottery);
        }

        public override void Init()
        {
            base.Init();
            m_lotterytrans = this.transform.Find("LotteryFrame/Lottery").GetComponent<RectTransform>();
            m_btn = this.transform.Find("LotteryFrame/Button2").GetComponent<Button>();
            m_btn2 = this.transform.Find("LotteryFrame/Button1").GetComponent<Button>();
            m_btn2Img = m_btn2.transform.GetComponent<Image>();
            m_btn2videoImg = m_btn2.transform.Find("guanggao").GetComponent<Image>();

            m_rewardPanel = this.transform.Find("ShowFrame").transform;
            m_rewardIcon=m_rewardPanel.Find("Prize/Image").GetComponent<Image>();
            m_text = m_rewardPanel.Find("Desc").GetComponent<Text>();
            m_confirmBtn = m_rewardPanel.Find("Button").GetComponent<Button>();

            m_leftTime = transform.Find("LotteryFrame/Left");
            m_leftText = m_leftTime.Find("Num").GetComponent<Text>();
            m_nextDayText = transform.Find("LotteryFrame/Reset").GetComponent<Text>();

            this.transform.Find("LotteryFrame/CloseBtn").GetComponent<Button>().onClick.AddListener(() =>
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_Close);
                Close();
            });
            // This button is visible only while free spins remain; StartRoll ignores presses
            // during a spin.
            m_btn.onClick.AddListener(() =>
            {
                StartRoll();
            });
            // The rolling check comes before the ad, so no ad plays mid-spin; the spin starts only
            // from the ad callback.
            m_btn2.onClick.AddListener(() =>
            {
                if (!m_bIsRolling)
                {
                    CommonMethod.ShowAds(VideoAdsType.Lottery, () =>
                    {
                        StartRoll();
                    });
                }
            });

            m_confirmBtn.onClick.AddListener(() =>
            {
                m_rewardPanel.gameObject.SetActive(false);
            });
        }

        public override void OnPanelShow()
        {
            base.OnPanelShow();
            Refresh();
            // Opening the panel clears the free-lottery pop-up tip if it is set.
            if (Singleton<TipsManager>.Instance.GetPopUpTipsState(MainPanel.PopUpTipsType.FreeLottery))
            {
                Singleton<TipsManager>.Instance.SetPopUpTips(MainPanel.PopUpTipsType.FreeLottery, false);
            }
            RefreshTime();

            // Any timer from an earlier show is removed first, so showing the panel again does not
            // leave two timers writing the countdown.
            InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iRefreshTimerID, false);
            m_iRefreshTimerID = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 1000, -1, (seq) =>
            {
                RefreshTime();
            }, this);
        }

        public override void OnPanelHide()
        {
            base.OnPanelHide();

            InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iRefreshTimerID, false);
        }

        private void Close()
        {
            // Closing is ignored while the wheel is spinning.
            if (!m_bIsRolling)
            {
                Singleton<UIControlManager>.Instance.RollBack(this);
            }
        }

        private void Refresh()
        {
            m_bIsRolling = false;
            int freeCount = (int)TimeDataManager.Instance.GetDailyData(ValueType.FreeLottery);
            // Free spins take priority: the ad button and its remaining count appear only when the
            // free count is 0 or less.
            if (freeCount > 0)
            {
                m_btn.gameObject.SetActive(true);
                m_btn2.gameObject.SetActive(false);
                m_free = true;
                m_leftTime.gameObject.SetActive(false);
            }
            else
            {
                m_free = false;
                freeCount = (int)TimeDataManager.Instance.GetDailyData(ValueType.AdsLottery);
                m_leftTime.gameObject.SetActive(true);
                m_leftText.text = freeCount.ToString();
                m_btn.gameObject.SetActive(false);
                m_btn2.gameObject.SetActive(true);
                // With no ad spins left, the button stays visible but is greyed and disabled.
                if (freeCount > 0)
                {
                    m_btn2.interactable = true;
                    m_btn2Img.color = Color.white;
                    m_btn2videoImg.color = Color.white; 
                }
                else
                {
                    m_btn2.interactable = false;
                    m_btn2Img.color = Color.grey;
                    m_btn2videoImg.color = Color.grey;
                }
            }
        }

        private void RefreshTime()
        {
            // Only the Hours, Minutes and Seconds parts are shown, each padded to two digits, so 1
            // h 5 min 9 s becomes 01:05:09 before the suffix; whole days in the span are not
            // displayed.
            TimeSpan span = TimeDataManager.Instance.GetNextLottery() - VerifyManager.Instance.GetNowTime();
            m_nextDayText.text = span.Hours.ToString().PadLeft(2, '0') + ":" + 
                                 span.Minutes.ToString().PadLeft(2, '0') + ":" +
                                 span.Seconds.ToString().PadLeft(2, '0') + "后重置";
        }

        /// <summary>
        /// Each sector spans 60 degrees and the result is random within its middle 40, staying 10
        /// degrees from each border; for example SmallDiamond falls in 70–110 around a centre of
        /// 90. Going round the wheel, the sectors are not in enum order. Count matches no case and
        /// gives 0.
        /// </summary>
        private float GetEndAngle(RewardType type)
        {
            float angle = 0;
            switch (type)
            {
                case RewardType.SmallGold:
                    angle = UnityEngine.Random.Range(10f, 50f);
                    break;
                case RewardType.SmallDiamond:
                    angle = UnityEngine.Random.Range(70f, 110f);
                    break;
                case RewardType.Power:
                    angle = UnityEngine.Random.Range(130f,170f);
                    break;
                case RewardType.BigGold:
                    angle = UnityEngine.Random.Range(190f,230f);
                    break;
                case RewardType.BigDiamond:
                    angle = UnityEngine.Random.Range(250f,290f);
                    break;
                case RewardType.ExtraGold:
                    angle = UnityEngine.Random.Range(310f,350f);
                    break;
            }
            return angle;
        }

        public void StartRoll()
        {
            if (!m_bIsRolling)
            {
                m_ffastrotatetime = m_fmaxtime;
                // Over the 4-second phase the sine argument runs from 0 to PI, so the speed starts
                // at 0, peaks at 1000 degrees per second at 2 seconds and falls back.
                m_fanglespeed =  Mathf.PI / m_ffastrotatetime;
                m_ffinalrotatetime = 0;
                m_bIsRolling = true;
                // Integer Random.Range excludes its upper bound, so the pick is uniform over the
                // six prizes and never Count.
                m_rewardItem = (RewardType) UnityEngine.Random.Range(0, (int)RewardType.Count);
                // The extra 360 puts the target above any current angle, since localEulerAngles.z
                // stays below 360, so the stop distance in Update is always positive.
                m_fendangle = GetEndAngle(m_rewardItem) + 360f;
                MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_LotteryStart);
            }
        }

        private void ShowReward(RewardType type)
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_LotteryEnd);
            // m_free was set by the last Refresh before the spin, so the counter charged matches
            // the button that started it.
            if (m_free)
            {
                Singleton<TimeDataManager>.Instance.ReduceDailyData(ValueType.FreeLottery, 1);
                Singleton<ReportManager>.Instance.Report(ReportType.LotteryUsed, LotteryType.Free);
                Singleton<TipsManager>.Instance.LotterChange();
            }
            else
            {
                Singleton<TimeDataManager>.Instance.ReduceDailyData(ValueType.AdsLottery, 1);
                Singleton<ReportManager>.Instance.Report(ReportType.LotteryUsed, LotteryType.Adv);
            }
            Singleton<MissionManager>.Instance.OnMissionChanged(MissionType.Lottery, 0);
            m_rewardPanel.gameObject.SetActive(true);
            m_rewardIcon.sprite = GetRewardIcon(type);
            m_rewardIcon.SetNativeSize();
            // Gold prizes scale with GetBuyMoney: half of it for SmallGold and one and a half
            // times it for BigGold.
            BigValue moneyBuy = MonoSingleton<GameFrameWork>.Instance.GetBuyMoney();
            switch (type)
            {
                case RewardType.SmallGold:
                    BigValue smallGoldAdd = moneyBuy * 0.5f;
                    m_text.text = "X" + smallGoldAdd.ToIntString();
                    DataManager.Instance.AddBigValue(BigValueType.Money, smallGoldAdd);
                    Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Gold, new Amount<double>(smallGoldAdd.m_innerValue),
                        GainFlag.Lottery);
                    break;
                case RewardType.BigGold:
                    BigValue bigGoldAdd = moneyBuy * 1.5f;
                    m_text.text = "X" + bigGoldAdd.ToIntString();
                    DataManager.Instance.AddBigValue(BigValueType.Money, bigGoldAdd);
                    Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Gold, new Amount<double>(bigGoldAdd.m_innerValue),
                        GainFlag.Lottery);
                    break;
                case RewardType.SmallDiamond:
                    m_text.text = "X1";
                    DataManager.Instance.AddValue(ValueType.Diamond, 1);
                    Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Diamond, new Amount<int>(1),
                        GainFlag.Lottery);
                    break;
                case RewardType.BigDiamond:
                    m_text.text = "X3";
                    DataManager.Instance.AddValue(ValueType.Diamond, 3);
                    Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Diamond, new Amount<int>(3),
                        GainFlag.Lottery);
                    break;
                case RewardType.Power:
                    m_text.text = "X5";
                    DataManager.Instance.AddValue(ValueType.Power, 5);
                    Singleton<ReportManager>.Instance.Report(ReportType.ResGain, ResType.Power, new Amount<int>(5),
                        GainFlag.Lottery);
                    break;
                case RewardType.ExtraGold:
                    // ExtraGold grants no currency; it passes 15 to AddDoubleCatEarnTime and shows
                    // fixed text.
                    m_text.text = "展览馆收益翻5倍，持续15分钟";
                    Singleton<TimeDataManager>.Instance.AddDoubleCatEarnTime(15);
                    break;
            }
            // Redraws the buttons from the reduced counters, which can move the panel from the
            // free button to the ad button.
            Refresh();
        }

        /// <summary>
        /// Each call loads the Lottery atlas from Resources and takes the prize's sprite; Count
        /// matches no case and returns null.
        /// </summary>
        private Sprite GetRewardIcon(RewardType type)
        {
            Sprite icon = null;
            switch (type)
            {
                case RewardType.SmallGold:
                    icon = Resources.Load<UnityEngine.U2D.SpriteAtlas>("UIAtlas/Lottery").GetSprite("Prize_1");
                    break;
                case RewardType.BigGold:
                    icon = Resources.Load<UnityEngine.U2D.SpriteAtlas>("UIAtlas/Lottery").GetSprite("Prize_2");
                    break;
                case RewardType.SmallDiamond:
                    icon = Resources.Load<UnityEngine.U2D.SpriteAtlas>("UIAtlas/Lottery").GetSprite("Prize_3");
                    break;
                case RewardType.BigDiamond:
                    icon = Resources.Load<UnityEngine.U2D.SpriteAtlas>("UIAtlas/Lottery").GetSprite("Prize_6");
                    break;
                case RewardType.Power:
                    icon = Resources.Load<UnityEngine.U2D.SpriteAtlas>("UIAtlas/Lottery").GetSprite("Prize_4");
                    break;
                case RewardType.ExtraGold:
                    icon = Resources.Load<UnityEngine.U2D.SpriteAtlas>("UIAtlas/Lottery").GetSprite("Prize_5");
                    break;
            }
            return icon;
        }

        /// <summary>
        /// Frame state kept in fields: angle holds the wheel's current z, and speed keeps the
        /// degrees per second reached at the phase handoff, which the stop phase eases down from.
        /// </summary>
        private float angle;
        private float speed;

        public void Update()
        {
            if (m_bIsRolling)
            {
                angle = m_lotterytrans.localEulerAngles.z;
                if (m_ffastrotatetime > 0)
                {
                    if (m_ffastrotatetime > 0.5f)
                    {
                        // Degrees per second from elapsed time times PI/4; at 1 second elapsed,
                        // sin(PI/4) ≈ 0.707 gives about 707.
                        speed = Mathf.Sin((m_fmaxtime - m_ffastrotatetime) * m_fanglespeed) * 1000;
                        m_lotterytrans.localRotation = Quaternion.Euler(0, 0, angle + speed * Time.deltaTime);
                        m_ffastrotatetime -= Time.deltaTime;
                    }
                    else
                    {
                        // This matches the speed at 3.5 seconds elapsed, by symmetry of the sine:
                        // sin(PI/8) × 1000 ≈ 383 degrees per second.
                        speed = Mathf.Sin(0.5f * m_fanglespeed) * 1000;
                        // A linear fall from speed to zero covers speed × T / 2 degrees, so T = 2
                        // × distance / speed; for angle 100 and target 390, the distance 290 gives
                        // T ≈ 580 / 383 ≈ 1.51 seconds.
                        m_fmaxfinaltime = (m_fendangle - angle)/speed * 2;
                        m_ffinalrotatetime = m_fmaxfinaltime;
                        m_ffastrotatetime = 0;
                    }
                }
                if (m_ffinalrotatetime > 0)
                {
                    // Speed falls linearly from the handoff speed to zero as the elapsed share of
                    // T goes from 0 to 1; because it is applied per frame, the wheel stops near
                    // the target rather than exactly on it.
                    float finalspeed = Mathf.Lerp(speed, 0, (m_fmaxfinaltime-m_ffinalrotatetime)/m_fmaxfinaltime);
                    m_lotterytrans.localRotation = Quaternion.Euler(0, 0, angle + finalspeed * Time.deltaTime);
                    m_ffinalrotatetime -= Time.deltaTime;

                    // The reward is granted once, in the frame the stop timer drops below zero.
                    if (m_ffinalrotatetime < 0)
                    {
                        ShowReward(m_rewardItem);
                        m_bIsRolling = false;
                    }
                }
            }
        }
    }
}
