/*
 * Shown briefly with a callback: once just over one second has passed, it rolls itself back and
 * then runs that callback.
 */
using UnityEngine;

namespace DaldeTro
{
    public class GetPiecePanel : PanelBase
    {
        float m_fLastTime;
        System.Action m_action;
        public GetPiecePanel()
        {
            Init(PanelLayer.Foreground, PanelType.GetPiece, BannerAttr.DontNeed);
        }

        public override void BeforePanelShow(bool bRollback, params object[] data)
        {
            base.BeforePanelShow(bRollback, data);
            m_fLastTime = 0.0f;
            // data[0] must be a System.Action or null; any other type makes the cast throw.
            m_action = (System.Action)data[0];
        }

        void Update()
        {
            m_fLastTime += Time.deltaTime;
            if (m_fLastTime > 1.0f)
            {
                Singleton<UIControlManager>.Instance.RollBack(this);
                m_fLastTime = 0.0f;
                if (m_action != null)
                    m_action();
            }
        }
    }
}
