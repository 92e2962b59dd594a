/*
 * Slides a mission tip banner in from above when a MissionTip message arrives, and closes the
 * panel shortly after the message ends. OnMessageTrigger sets the text and tweens the frame from
 * its hidden to its shown position. OnMessageOver sets m_hideTime, and Update rolls the panel back
 * once that moment passes. m_tween holds the running slide, and each new slide kills the old one
 * so that two tweens never move the frame at once.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RalriDor;

namespace DaldeTro {
    public class TaskTipPanel : PanelBase, IMessage<MissionTip>{
        private Text m_missionText;
        private RectTransform m_frameTrans;
        private Tween m_tween;
        private Vector2 m_hidePos = Vector2.zero;
        private Vector2 m_showPos = Vector2.zero;
        /// <summary>
        /// Realtime moment at which Update closes the panel; 0 means no close is pending.
        /// </summary>
        private float m_hideTime;

        public TaskTipPanel() {

        }

        public override void Init() {
            base.Init();
            Init(PanelLayer.Tip, PanelType.TaskTip);
            m_missionText = transform.Find("Frame/TextFrame/Text").GetComponent<Text>();
            m_frameTrans = transform.Find("Frame").GetComponent<RectTransform>();
            m_showPos = m_frameTrans.anchoredPosition;
            // The hidden spot is one frame height above the shown one. For example, shown at y -50
            // with a height of 120 gives hidden at y 70.
            m_hidePos = new Vector3(m_showPos.x, m_showPos.y + m_frameTrans.rect.height);
        } 

        void IMessage<MissionTip>.OnMessageHide() {
            if (m_tween != null) {
                m_tween.Kill();
                m_tween = null;
            }
            m_tween = DOTween.To(
                () => m_frameTrans.anchoredPosition,
                r => m_frameTrans.anchoredPosition = r,
                m_hidePos,
                0.5f
                ); 
        }

        void IMessage<MissionTip>.OnMessageTrigger(MissionTip msg) {
            m_missionText.text = msg.desc;
            if (m_tween != null) {
                m_tween.Kill();
                m_tween = null;
            }
            m_frameTrans.anchoredPosition = m_hidePos;
            m_tween = DOTween.To(
                () => m_frameTrans.anchoredPosition,
                r => m_frameTrans.anchoredPosition = r,
                m_showPos,
                0.5f
                );
            // A new message cancels any close still pending from the previous one.
            m_hideTime = 0f;
        }

        void IMessage<MissionTip>.OnMessageOver() {
            // Realtime is used, so the half-second delay ignores Time.timeScale.
            m_hideTime = Time.realtimeSinceStartup + 0.5f;
        }

        private void Update() {
            if (m_hideTime == 0f) {
                return;
            }
            float time = Time.realtimeSinceStartup;
            if (time > m_hideTime) {
                m_hideTime = 0f;
                if (m_tween != null) {
                    m_tween.Kill();
                    m_tween = null;
                }
                UIControlManager.Instance.RollBack(this);
            }
        }

    }
}
