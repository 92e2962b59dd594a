/*
 * Base MonoBehaviour for UI panels that can also hold child panels, at most one per PanelType. The
 * show hooks, BeforePanelShow and OnPanelShow, reach the children only while m_bNeedShowSubPan is
 * true, but OnPanelHide and OnPanelRelease always cascade to them. Subclasses record their layer,
 * type, sub-panel flag and banner attribute through the protected Init overloads, which all end in
 * the four-argument form. Children are fetched from UIControlManager and given a canvas sorting
 * order based on this panel's layer.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DaldeTro
{
    public class PanelBase : MonoBehaviour, IPanelControl
    {
        /// <summary>
        /// Each type appears at most once, because every AddSubPanel variant fetches a panel only
        /// when its key is absent.
        /// </summary>
        protected Dictionary<PanelType, IPanelControl> m_allSubPan = new Dictionary<PanelType, IPanelControl>();
        PanelLayer m_ePanelLayer;
        PanelType m_ePanelType;
        bool m_bNeedShowSubPan = true;
        BannerAttr m_bannerattr = BannerAttr.DontCare;

        public virtual bool CanShowPanel()
        {
            return true;
        }

        public virtual void BeforePanelShow(bool bRollback, params object[] data)
        {
            if (m_bNeedShowSubPan)
            {
                foreach (var item in m_allSubPan)
                {
                    item.Value.BeforePanelShow(bRollback, data);
                }
            }
        }

        public virtual void OnPanelShow()
        {
            gameObject.SetActive(true);
            if (m_bNeedShowSubPan)
            {
                foreach (var item in m_allSubPan)
                {
                    item.Value.OnPanelShow();
                }
            }
        }

        public virtual void OnPanelHide()
        {
            gameObject.SetActive(false);
            foreach (var item in m_allSubPan)
            {
                item.Value.OnPanelHide();
            }
        }

        /// <summary>
        /// Hides first when still active, so the hide cascade reaches the children before each one
        /// receives OnPanelRelease.
        /// </summary>
        public virtual void OnPanelRelease()
        {
            if (gameObject.activeSelf)
            {
                OnPanelHide();
            }
            gameObject.SetActive(false);
            foreach (var item in m_allSubPan)
            {
                item.Value.OnPanelRelease();
            }
        }

        public BannerAttr GetBannerAttr()
        {
            return m_bannerattr;
        }

        public bool IsVisible()
        {
            return gameObject.activeSelf;
        }

        /// <summary>
        /// The argument is the whole GameObject, so the panel's object and everything under it is
        /// removed, not just this component.
        /// </summary>
        public void Destroy()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// When an object named UICamera exists, the Canvas on this object switches to screen-space
        /// camera mode on that camera at plane distance 10. Otherwise the canvas keeps its authored
        /// render mode.
        /// </summary>
        void Awake()
        {
            var uicameraObj = GameObject.Find("UICamera");
            if (uicameraObj != null)
            {
                var canvas = GetComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = uicameraObj.GetComponent<Camera>();
                canvas.planeDistance = 10;
            }
        }

        /// <summary>
        /// Public hook where subclasses look up their child objects. The base does nothing here.
        /// </summary>
        public virtual void Init()
        {

        }

        public PanelLayer GetPanelLayer()
        {
            return m_ePanelLayer;
        }

        public PanelType GetPanelType()
        {
            return m_ePanelType;
        }

        /// <summary>
        /// The shorter overloads below default needShowSub to true and banner to
        /// BannerAttr.DontCare.
        /// </summary>
        protected void Init(PanelLayer ly, PanelType pt, bool needShowSub, BannerAttr banner)
        {
            m_ePanelLayer = ly;
            m_ePanelType = pt;
            m_bNeedShowSubPan = needShowSub;
            m_bannerattr = banner;
        }

        protected void Init(PanelLayer ly, PanelType pt, bool needShowSub)
        {
            Init(ly, pt, needShowSub, BannerAttr.DontCare);
        }

        protected void Init(PanelLayer ly, PanelType pt, BannerAttr banner)
        {
            Init(ly, pt, true, banner);
        }

        protected void Init(PanelLayer ly, PanelType pt)
        {
            Init(ly, pt, true, BannerAttr.DontCare);
        }

        /// <summary>
        /// Fetches, registers and shows the panel at once. Its sorting order is layer ×
        /// m_iLayerSpacing + count × 50, counted after insertion. With a layer value of 2 and a
        /// spacing of 1000, the first child gets 2050 and the second 2100. A type already present
        /// is neither fetched again nor shown again.
        /// </summary>
        public void AddSubPanel(PanelType type)
        {
            IPanelControl panelBase = null;
            if (m_allSubPan.TryGetValue(type, out panelBase) == false)
            {
                panelBase = Singleton<UIControlManager>.Instance.GetPanel<IPanelControl>(type);
                m_allSubPan[type] = panelBase;
                panelBase.SetCanvasOrder((int)this.m_ePanelLayer * Singleton<UIControlManager>.Instance.m_iLayerSpacing + m_allSubPan.Count * 50);
                panelBase.BeforePanelShow(false);
                panelBase.OnPanelShow();
            }
        }

        /// <summary>
        /// Same flow as above, but the caller supplies the sorting order.
        /// </summary>
        public void AddSubPanel(PanelType type,int layerOrder)
        {
            IPanelControl panelBase = null;
            if (m_allSubPan.TryGetValue(type, out panelBase) == false)
            {
                panelBase = Singleton<UIControlManager>.Instance.GetPanel<IPanelControl>(type);
                m_allSubPan[type] = panelBase;
                panelBase.SetCanvasOrder(layerOrder);
                panelBase.BeforePanelShow(false);
                panelBase.OnPanelShow();
            }
        }

        /// <summary>
        /// Registers and orders the child without calling its show hooks, so it is shown later by
        /// this panel's own BeforePanelShow and OnPanelShow. Returns the existing instance when the
        /// type is already registered.
        /// </summary>
        public IPanelControl AddSubPanelBeforeShow(PanelType type)
        {
            IPanelControl panelBase = null;
            if (m_allSubPan.TryGetValue(type, out panelBase) == false)
            {
                panelBase = Singleton<UIControlManager>.Instance.GetPanel<IPanelControl>(type);
                m_allSubPan[type] = panelBase;
                panelBase.SetCanvasOrder((int)this.m_ePanelLayer * Singleton<UIControlManager>.Instance.m_iLayerSpacing + m_allSubPan.Count * 50);
            }
            return panelBase;
        }

        /// <summary>
        /// Returns null when no child of that type is registered.
        /// </summary>
        public IPanelControl GetSubPanel(PanelType type)
        {
            IPanelControl panelBase = null;
            m_allSubPan.TryGetValue(type, out panelBase);
            return panelBase;
        }

        public void SetCanvasOrder(int order)
        {
            var canvas = GetComponent<Canvas>();
            canvas.sortingOrder = order;
        }
    }
}
