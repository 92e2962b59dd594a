/*
 * Shows a wave or boss warning on the Warning layer and rolls itself back after a 2000 ms game
 * timer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro
{
    public class WarningPanel : PanelBase
    {
        GameObject m_waveA;
        GameObject m_waveB;
        GameObject m_boss;
        int m_iHideTimer = 0;

        public override void Init()
        {
            base.Init();
            Init(PanelLayer.Warning, PanelType.Warning);
            m_waveA = transform.Find("Bo2").gameObject;
            m_waveB = transform.Find("Bo3").gameObject;
            m_boss = transform.Find("Boss").gameObject;
        }

        public override void BeforePanelShow(bool bRollback, params object[] data)
        {
            base.BeforePanelShow(bRollback, data);
            // The cast throws when no data is passed or data[0] is not a boxed int. A value of 2
            // shows Bo2, 3 shows Bo3 and 1 shows Boss; any other value logs an error and leaves
            // the children as they were.
            int index = (int)data[0];
            if (index == 2)
            {
                m_waveA.SetActive(true);
                m_waveB.SetActive(false);
                m_boss.SetActive(false);
            }
            else if (index == 3)
            {
                m_waveA.SetActive(false);
                m_waveB.SetActive(true);
                m_boss.SetActive(false);
            }
            else if (index == 1)
            {
                m_waveA.SetActive(false);
                m_waveB.SetActive(false);
                m_boss.SetActive(true);
            }
            else
            {
                Debug.LogError("wave warning error!");
            }
            // The timer id is kept so OnPanelHide can remove it. The callback zeroes the id after
            // rolling back.
            m_iHideTimer = RalriDor.InnerTimerHelper.AddTimer(Singleton<GameTimerManager>.Instance, 2000, (int seq) =>
            {
                Singleton<UIControlManager>.Instance.RollBack(this);
                m_iHideTimer = 0;
            }, this);
        }

        /// <summary>
        /// Removes the pending timer so it cannot roll the panel back after the panel was already
        /// hidden.
        /// </summary>
        public override void OnPanelHide()
        {
            base.OnPanelHide();
            RalriDor.InnerTimerHelper.RemoveTimer(Singleton<GameTimerManager>.Instance, ref m_iHideTimer);
        }
    }
}
