/*
 * Shows messages one at a time on registered UI panels, with timing. The manager's Init, which
 * Singleton runs on first Instance access, builds each queue, and its Update ticks them all.
 * Callers get a typed queue with GetMessageQueue and call AddMessage. An idle queue opens its
 * panels, keeps them as IMessage<T> listeners and shows the message at once. Messages that arrive
 * while one is showing wait in a list, and OnUpdate advances through them as the lock timer runs
 * out. When the list is empty, the panels are told the run is over and the listeners are dropped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DaldeTro
{
    public class MessageQueueManager : Singleton<MessageQueueManager>
    {
        private List<IMessageQueue> m_allMessageQueue = new List<IMessageQueue>();

        public override void Init()
        {
            // One queue of MissionTip messages on the TaskTip panel: 1 second between queued
            // messages and 3 seconds for the last one.
            CreateMessageQueue<MessageQueue<RalriDor.MissionTip>>(1, 3, PanelType.TaskTip);
        }

        void CreateMessageQueue<T>(float interval, float stay, params PanelType[] pans) where T : IMessageQueue, new()
        {
            var msgQueue = new T();
            msgQueue.Init(interval, stay);
            for (int i = 0, count = pans.Length; i < count; ++i)
            {
                msgQueue.RegistPanel(pans[i]);
            }
            m_allMessageQueue.Add(msgQueue);
        }

        /// <summary>
        /// Returns the first queue whose type is MessageQueue&lt;T&gt;, or null.
        /// </summary>
        public MessageQueue<T> GetMessageQueue<T>()
        {
            MessageQueue<T> msg = null;
            for (int i = 0, count = m_allMessageQueue.Count; i < count; ++i)
            {
                msg = m_allMessageQueue[i] as MessageQueue<T>;
                if (msg != null)
                    break;
            }
            return msg;
        }

        /// <summary>
        /// The manager is not a MonoBehaviour, so this must be called once per frame by its owner
        /// for any queue timer to advance.
        /// </summary>
        public void Update()
        {
            for (int i = 0, count = m_allMessageQueue.Count; i < count; ++i)
            {
                m_allMessageQueue[i].OnUpdate(Time.deltaTime);
            }
        }

    }

    public class MessageQueue<T> : IMessageQueue
    {
        private float m_fIntervalTime;
        private float m_fStayTime;
        /// <summary>
        /// Time left before the current message gives way. Zero or below means idle, with no panel
        /// open.
        /// </summary>
        private float m_fLockTimer;
        private List<T> m_allMessage = new List<T>();
        private List<PanelType> m_allPanel = new List<PanelType>();
        private List<IMessage<T>> m_allRegistedCB = new List<IMessage<T>>();

        void IMessageQueue.Init(float interval, float stay)
        {
            m_fIntervalTime = interval;
            m_fStayTime = stay;
        }

        void IMessageQueue.RegistPanel(PanelType type)
        {
            m_allPanel.Add(type);
        }

        public void AddMessage(T message)
        {
            if (m_fLockTimer <= 0)
            {
                OnMessageBegin();
                ShowMessage(message);
                m_fLockTimer = m_fStayTime;
            }
            else
            {
                // Busy case: cap the time left at the interval so the shown message gives way
                // sooner. With stay 3 and interval 1, a second message arriving 0.5 s after the
                // first cuts the 2.5 s left to 1.
                m_fLockTimer = (m_fLockTimer > m_fIntervalTime) ? m_fIntervalTime : m_fLockTimer;
                m_allMessage.Add(message);
            }
        }

        void ShowMessage(T message)
        {
            for (int i = 0, count = m_allRegistedCB.Count; i < count; ++i)
            {
                m_allRegistedCB[i].OnMessageTrigger(message);
            }
        }

        void HideMessage()
        {
            for (int i = 0, count = m_allRegistedCB.Count; i < count; ++i)
            {
                m_allRegistedCB[i].OnMessageHide();
            }
        }

        void OnMessageBegin()
        {
            for (int i = 0, count = m_allPanel.Count; i < count; ++i)
            {
                // The panel becomes a listener only through this cast to IMessage<T>.
                var msgBar = Singleton<UIControlManager>.Instance.JumpToPanel(m_allPanel[i]) as IMessage<T>;
                m_allRegistedCB.Add(msgBar);
            }
        }

        void OnMessageOver()
        {
            for (int i = 0, count = m_allRegistedCB.Count; i < count; ++i)
            {
                m_allRegistedCB[i].OnMessageOver();
            }
            m_allRegistedCB.Clear();
        }

        void IMessageQueue.OnUpdate(float delta)
        {
            if (m_fLockTimer > 0)
            {
                m_fLockTimer -= delta;
                // On expiry, show the next queued message for interval if more are waiting,
                // otherwise for stay. If nothing is queued, hide and close out. Clearing the
                // listeners there makes the next AddMessage reopen the panels.
                if (m_fLockTimer <= 0)
                {
                    if (m_allMessage.Count > 0)
                    {
                        HideMessage();
                        ShowMessage(m_allMessage[0]);
                        m_allMessage.RemoveAt(0);
                        if (m_allMessage.Count > 0)
                        {
                            m_fLockTimer = m_fIntervalTime;
                        }
                        else
                        {
                            m_fLockTimer = m_fStayTime;
                        }
                    }
                    else
                    {
                        HideMessage();
                        OnMessageOver();
                    }
                }
            }
        }
    }
}
