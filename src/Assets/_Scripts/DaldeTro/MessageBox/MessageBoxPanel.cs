/*
 * Confirm-or-cancel dialog on the announce layer. SetMessage sets the text and both callbacks.
 * Each button runs its callback if one was given and then rolls the panel back, so either choice
 * closes the box.
 */
using System;
using SyviBex;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro {
    /// <summary>
    /// Message box panel.
    /// </summary>
    public class MessageBoxPanel : PanelBase {

        private Text m_text;
        private Action m_Confirm;
        private Action m_Cancel;

        public MessageBoxPanel() {
            Init(PanelLayer.Announce, PanelType.MessageBox);
        }

        public override void Init()
        {
            base.Init();

            m_text = this.transform.Find("ShowFrame/Desc").GetComponent<Text>();
            this.transform.Find("ShowFrame/ConfirmBtn").GetComponent<Button>().onClick.AddListener(ConfirmClick);
            this.transform.Find("ShowFrame/CancelBtn").GetComponent<Button>().onClick.AddListener(CancelClick);
        }

        /// <summary>
        /// Either callback may be null. In that case, the matching button only closes the box.
        /// </summary>
        public void SetMessage(string str, Action Confirm, Action Cancel) {
            m_text.text = str;
            m_Confirm = Confirm;
            m_Cancel = Cancel;
        }

        public void ConfirmClick()
        {
            if (m_Confirm != null)
            {
                m_Confirm();
            }
            Singleton<UIControlManager>.Instance.RollBack(this);
        }

        public void CancelClick()
        {
            if (m_Cancel != null)
            {
                m_Cancel();
            }
            Singleton<UIControlManager>.Instance.RollBack(this);
        }
    }
}
