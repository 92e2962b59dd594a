/*
 * Shows short text bubbles over two spots, one for the cat and one for the rubbish bin, each
 * hidden again by its own TimerManager timer. ShowBubble writes the content, shows the bubble, and
 * starts a timer with a 5000 delay, first removing any timer still pending for that bubble.
 * Showing again therefore restarts the wait instead of adding a second timer. The panel starts
 * with both bubbles hidden and removes both timers when it hides.
 */
using UnityEngine;
using UnityEngine.UI;
using RalriDor;
using SyviBex;

namespace DaldeTro
{
    public class BubblePanel : PanelBase
    {
        public BubblePanel()
        {
            // BannerAttr.DontCare is passed to the base Init along with the Mid layer.
            Init(PanelLayer.Mid, PanelType.Bubble, BannerAttr.DontCare);
        }

        private Transform m_catBubble;
        /// <summary>
        /// The same content goes into the bubble's own Text and its "Text" child, so both always
        /// carry the same string.
        /// </summary>
        private Text m_catBubbleParent;
        private Text m_catBubbleTxt;
        private Transform m_rubbishBubble;
        private Text m_rubbishBubbleParent;
        private Text m_rubbishBubbleTxt;
        private int m_iCatBubbleTimerID;
        private int m_iRubbishBubbleTimerID;

        public override void Init()
        {
            base.Init();
            m_catBubble = transform.Find("CatBubble");
            m_catBubbleParent = m_catBubble.GetComponent<Text>();
            m_catBubbleTxt = m_catBubble.transform.Find("Text").GetComponent<Text>();

            m_rubbishBubble = transform.Find("RubbishBinBubble");
            m_rubbishBubbleParent = m_rubbishBubble.GetComponent<Text>();
            m_rubbishBubbleTxt = m_rubbishBubble.transform.Find("Text").GetComponent<Text>();
        }

        public override void BeforePanelShow(bool bRollback, params object[] data)
        {
            base.BeforePanelShow(bRollback,data);
            // Hiding both bubbles before every show, rollbacks included, means the panel never
            // reopens with leftover text.
            HideCatBubble();
            HideRubbishBinBubble();
        }

        public override void OnPanelShow()
        {
            base.OnPanelShow();
        }

        public override void OnPanelHide()
        {
            base.OnPanelHide();

            // Dropping both timers on hide keeps their callbacks from running against a hidden
            // panel.
            InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iCatBubbleTimerID);
            InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iRubbishBubbleTimerID);
        }

        public void ShowBubble(BubbleType bubbleType,string content)
        {
            switch(bubbleType)
            {
                case BubbleType.Cat:
                    m_catBubbleParent.text = content;
                    m_catBubbleTxt.text = content;
                    ShowCatBubble();
                    // Removing the pending timer first lets a new message restart the full delay;
                    // otherwise an older timer could hide the new text early.
                    InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iCatBubbleTimerID);
                    m_iCatBubbleTimerID = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 5000,
                        (int seq)=>
                        {
                            HideCatBubble();
                            // Zeroing the id after firing keeps the field from naming a timer that
                            // has already run.
                            m_iCatBubbleTimerID = 0;
                        }, this);
                    break;
                case BubbleType.RubbishBin:
                    m_rubbishBubbleParent.text = content;
                    m_rubbishBubbleTxt.text = content;
                    ShowRubbishBinBubble();
                    InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iRubbishBubbleTimerID);
                    m_iRubbishBubbleTimerID = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, 5000,
                        (int seq) =>
                        {
                            HideRubbishBinBubble();
                            // Same as for the cat: the finished timer's id is cleared.
                            m_iRubbishBubbleTimerID = 0;
                        }, this);
                    break;
            }
        }

        public void HideCatBubble()
        {
            m_catBubble.gameObject.SetActive(false);
        }

        private void ShowCatBubble()
        {
            m_catBubble.gameObject.SetActive(true);
        }

        public void HideRubbishBinBubble()
        {
            m_rubbishBubble.gameObject.SetActive(false);
        }

        private void ShowRubbishBinBubble()
        {
            m_rubbishBubble.gameObject.SetActive(true);
        }
    }
}
