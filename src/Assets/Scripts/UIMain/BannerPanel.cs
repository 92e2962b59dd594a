/*
 * Drives the top banner that shows energy, gold and diamonds, with buttons that open the resource
 * and shop panels. It also runs a power bubble with a mm:ss timer. UpdateByFramework refreshes the
 * three counters on each call and steps the bubble between its Show and Hide states, timed by
 * m_fLastChangeTime. The bubble shows for s_fShowTimeS, hides for s_fHideTimeS, and appears again
 * while power is below the recovery maximum; reaching the maximum hides it at once. SetBtnActive
 * turns both buttons into no-ops and hides their plus icons.
 */
using UnityEngine;
using UnityEngine.UI;
using RalriDor;
using SyviBex;

namespace DaldeTro {
    public class BannerPanel : PanelBase {
        public BannerPanel() {
            Init(PanelLayer.Banner,PanelType.Banner);
        }

        private enum PowerBubbleState
        {
            Show,
            Hide
        }

        private enum BtnFunc
        {
            Open,
            None
        }

        private Text m_energyText;
        private Text m_goldCoinText;
        private Text m_diamondText;
        private Transform m_powerBubble;
        private Text m_timeTxt;
        private Button m_powerBtn;
        private Transform m_powerPlus;
        private Button m_goldBtn;
        private Transform m_goldPlus;
        private BtnFunc m_ePowerBtnFunc;
        private BtnFunc m_eGoldBtnFunc;

        public override void Init()
        {
            base.Init();

            m_energyText = transform.Find("Energy/Text").GetComponent<Text>();
            m_goldCoinText = transform.Find("Gold/Text").GetComponent<Text>();
            m_diamondText = transform.Find("Diamond/Text").GetComponent<Text>();

            m_powerBtn = transform.Find("Energy/Button").GetComponent<Button>();
            // Clearing listeners first keeps a repeated Init from stacking several click handlers
            // on the same button.
            m_powerBtn.onClick.RemoveAllListeners();
            m_powerBtn.onClick.AddListener(() => { OnPowerBtnClick(); });
            m_powerBubble = transform.Find("Energy/Text/Bubble");
            m_powerPlus = transform.Find("Energy/plus");

            m_goldBtn = transform.Find("Gold/Button").GetComponent<Button>();
            m_goldBtn.onClick.RemoveAllListeners();
            m_goldBtn.onClick.AddListener(() => {
                OnGoldBtnClick();
            });
            m_goldPlus = transform.Find("Gold/plus");

            m_timeTxt = m_powerBubble.transform.Find("Time").GetComponent<Text>();
            // Also stamps m_fLastChangeTime, so with low power the first automatic show comes
            // s_fHideTimeS after Init.
            HidePowerBubble();

            m_ePowerBtnFunc = BtnFunc.Open;
            m_eGoldBtnFunc = BtnFunc.Open;

            m_powerPlus.gameObject.SetActive(true);
        }

        private void OnPowerBtnClick()
        {
            switch (m_ePowerBtnFunc)
            {
                case BtnFunc.Open:
                    // Power is read before opening the panel so the bubble shows only when power
                    // is below the recovery maximum.
                    var curPower = (int)Singleton<DataManager>.Instance.Get(ValueType.Power);
                    MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_ButtonClick);
                    Singleton<UIControlManager>.Instance.JumpToPanel<BuyResourcePanel>(PanelType.BuyResource);
                    if (curPower < CommonValues.m_iPowerRecoverMax)
                        ShowPowerBubble();
                    break;
                case BtnFunc.None:
                    break;
            }
        }

        private void OnGoldBtnClick()
        {
            switch (m_eGoldBtnFunc)
            {
                case BtnFunc.Open:
                    MonoSingleton<AudioManager>.Instance.PlaySound(SoundType.Sound_ButtonClick);
                    Singleton<UIControlManager>.Instance.JumpToPanel<ShopPanel>(PanelType.Shop);
                    break;
                case BtnFunc.None:
                    break;
            }
        }

        static float s_fShowTimeS = 5.0f;
        static float s_fHideTimeS = 30.0f;

        private float m_fLastChangeTime = -1;

        private PowerBubbleState m_ePowerBubbleState = PowerBubbleState.Hide;

        private void ShowPowerBubble()
        {
            m_ePowerBubbleState = PowerBubbleState.Show;
            m_fLastChangeTime = Time.realtimeSinceStartup;
            m_powerBubble.gameObject.SetActive(true);
        }

        private void HidePowerBubble()
        {
            m_ePowerBubbleState = PowerBubbleState.Hide;
            m_fLastChangeTime = Time.realtimeSinceStartup;
            m_powerBubble.gameObject.SetActive(false);
        }

        private void RefreshBubble()
        {
            if (Singleton<VerifyManager>.Instance.GetState() == VerifyManager.State.Success)
            {
                var onlineTime = Singleton<VerifyManager>.Instance.GetNowTime();
                // The next recovery is due m_fPowerRecoverTimeS seconds after DataManager last
                // updated power, measured against the time VerifyManager reports. The timer is
                // left unchanged unless VerifyManager is in its Success state.
                var recoverTime = Singleton<DataManager>.Instance.m_powerLastUpdateTime.AddSeconds(CommonValues.m_fPowerRecoverTimeS);
                var leftTimeSpan = recoverTime - onlineTime;
                var minute = leftTimeSpan.Minutes;
                var second = leftTimeSpan.Seconds;
                // Only the Minutes and Seconds components are used, so any whole hours in the span
                // are not shown. For example, 4 min 7 s left becomes "04:07".
                m_timeTxt.text = minute.ToString().PadLeft(2, '0') + ":" + second.ToString().PadLeft(2, '0');
            }
        }

        public void SetBtnActive(bool active)
        {
            // Button listeners stay attached; only the BtnFunc value decides whether a click does
            // anything.
            if (active)
            {
                m_ePowerBtnFunc = BtnFunc.Open;
                m_powerPlus.gameObject.SetActive(true);
                m_eGoldBtnFunc = BtnFunc.Open;
                m_goldPlus.gameObject.SetActive(true);
            }
            else
            {
                m_ePowerBtnFunc = BtnFunc.None;
                m_powerPlus.gameObject.SetActive(false);
                m_eGoldBtnFunc = BtnFunc.None;
                m_goldPlus.gameObject.SetActive(false);
            }
        }

        public void UpdateByFramework() {
            m_goldCoinText.text = Singleton<DataManager>.Instance.Get(BigValueType.Money).ToIntString();
            var curPower = (int)Singleton<DataManager>.Instance.Get(ValueType.Power);
            m_energyText.text = CommonMethod.IntToBigIntStr(curPower);
            int dNum = Singleton<DataManager>.Instance.GetDiamondNum();
            m_diamondText.text = CommonMethod.IntToBigIntStr(dNum);
            var curTime = Time.realtimeSinceStartup;
            switch(m_ePowerBubbleState)
            {
                case PowerBubbleState.Show:
                    // Full power hides the bubble at once. Otherwise it stays up for 5 s,
                    // refreshing its timer text on each call.
                    if (curPower >= CommonValues.m_iPowerRecoverMax)
                        HidePowerBubble();
                    else if (curTime - m_fLastChangeTime > s_fShowTimeS)//超时了，隐藏
                        HidePowerBubble();
                    else//显示更新
                        RefreshBubble();

                    break;
                case PowerBubbleState.Hide:
                    if (curPower >= CommonValues.m_iPowerRecoverMax)
                        ;//不用管
                    else if(curTime - m_fLastChangeTime > s_fHideTimeS)//隐藏超时了，显示并更新
                    {
                        ShowPowerBubble();
                        RefreshBubble();
                    }
                    break;
            }
        }

        public Vector3 GetGoldEndPos() {
            // Returns the gold text's world position.
            return m_goldCoinText.transform.position;
        }
    }
}
