/*
 * Shows a short text tip that waits, then fades out and closes itself. BeforePanelShow takes the
 * text and the wait time from the show data. OnPanelShow restores the colors saved in Init and
 * starts the wait. Update counts the wait down, then lowers the image and text alpha together over
 * m_fLeaveTimer seconds before rolling back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro 
{
    public class MessageTipPanel : PanelBase
    {    
        /// <summary>
        /// These fields are not looked up in Init, so they must already be set when Init reads the
        /// m_image and m_text colors.
        /// </summary>
        public Text m_textMask;
        public Text m_text;
        public Image m_image;

        private float m_fWaitTimer = 1f;            // 等待时间
        private float m_fLeaveTimer = 1f;           // 淡出时间

        private Color m_imgInitColor = Color.white;
        private Color m_imgColor = Color.black;
        private float m_fColorAlpha = 0f;

        private Color m_txtInitColor = Color.white;
        private Color m_txtColor = Color.black;

        private float m_fWaitTime = 0f;

        private MessageTipPanel()
        {
            Init(PanelLayer.Announce, PanelType.MessageTip);
        }

        private void SetMessage(string str, float showTime = 1f)
        {
            m_textMask.text = str;
            m_text.text = str;
            m_fWaitTimer = showTime;
        }

        public override void Init()
        {
            base.Init();
            m_imgInitColor = m_image.color;
            m_txtInitColor = m_text.color;
        }

        public override void BeforePanelShow(bool bRollback, params object[] data)
        {
            base.BeforePanelShow(bRollback, data);

            if (!bRollback)
            {
                m_textMask.text = (string)data[0];
                m_text.text = (string)data[0];
                // data[1] must be a boxed float; an int or a double there throws
                // InvalidCastException on unboxing. On a rollback, the previous text and wait time
                // are kept.
                m_fWaitTimer = (float)data[1];
            }
        }

        public override void OnPanelShow()
        {
            base.OnPanelShow();
            m_image.color = m_imgInitColor;
            m_imgColor = m_imgInitColor;
            m_fColorAlpha = m_imgInitColor.a;
            m_txtColor = m_txtInitColor;
            m_text.color = m_txtColor;
            m_fWaitTime = m_fWaitTimer;
        }

        private void Update()
        {
            if (m_fWaitTime > 0)
            {
                m_fWaitTime -= Time.deltaTime;
            }
            else 
            {
                if (m_fColorAlpha >= 0)
                {
                    // With a starting alpha of 1 and an m_fLeaveTimer of 1, the fade takes one
                    // second. The frame that drives alpha below 0 shows 0, and the next frame
                    // rolls the panel back.
                    m_fColorAlpha -= Time.deltaTime / m_fLeaveTimer;
                    m_imgColor.a = m_fColorAlpha < 0 ? 0 : m_fColorAlpha;
                    // Text alpha copies the image alpha, so both vanish together whatever the
                    // text's starting alpha.
                    m_txtColor.a = m_imgColor.a;
                    m_image.color = m_imgColor;
                    m_text.color = m_txtColor;
                }
                else
                {
                    Singleton<UIControlManager>.Instance.RollBack(this);
                }
            }
        }
    }
}
