/*
 * Plays a countdown panel for s_iADtime seconds, shows the seconds left, then rolls the panel back
 * and runs a callback. SetCallBack starts the countdown by storing its start in lastPauseTime.
 * Update runs it on real time, ends it once, and treats -1 as "no countdown running". Hiding the
 * panel resets that marker, so a hidden panel does not run the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using RalriDor;
using SyviBex;
using System;

namespace DaldeTro {
    public class AdverPanel : PanelBase {
        public AdverPanel() {
            this.Init(PanelLayer.Adver, PanelType.Adver);
        }

        private Text m_countTxt;
        private int m_iCountDown;
        private Action m_cb;

        public override void Init() {
            base.Init();
            m_countTxt = transform.Find("Count").GetComponent<Text>();
            lastPauseTime = -1;
        }

        public void SetCallBack(Action cb) {
            m_cb = cb;
            m_iCountDown = s_iADtime;
            m_countTxt.text = m_iCountDown.ToString();
            // realtimeSinceStartup is not scaled by Time.timeScale, so the countdown keeps going
            // if the game is paused.
            lastPauseTime = Time.realtimeSinceStartup;
        }

        public override void OnPanelShow() {
            base.OnPanelShow();
        }

        public override void OnPanelHide() {
            base.OnPanelHide();
            // Resetting to -1 stops Update from counting, so the callback is not run for a panel
            // hidden early.
            lastPauseTime = -1;
        }

        private void OnADEnd() {
            // The panel rolls back before the callback runs, so the callback sees the panel
            // already gone.
            Singleton<UIControlManager>.Instance.RollBack(this);
            m_cb?.Invoke();
        }

        static int s_iADtime = 3;

        float lastPauseTime = -1;

        private void Update() {
            if(lastPauseTime != -1) {
                // The value is truncated toward zero. For example, after 0.5 s it is (int)3.5 = 3,
                // after 1.5 s it is 2, and after 2.5 s it is 1.
                int diff = (int)(s_iADtime - (Time.realtimeSinceStartup - lastPauseTime) + 1);
                m_countTxt.text = diff.ToString();
                if (Time.realtimeSinceStartup - lastPauseTime > s_iADtime) {
                    // Clearing the marker before OnADEnd means the end is handled in only one
                    // frame.
                    lastPauseTime = -1;
                    OnADEnd();
                }
            }
        }
    }
}
