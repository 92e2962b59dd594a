/*
 * The contract each panel keeps: whether it may show, hooks around showing, hiding and release,
 * its layer, type, banner need and visibility, setup and teardown, and its canvas order.
 */
namespace DaldeTro
{
    public interface IPanelControl
    {
        bool CanShowPanel();
        void BeforePanelShow(bool bRollback, params object[] data);
        void OnPanelShow();
        void OnPanelHide();
        void OnPanelRelease();
        BannerAttr GetBannerAttr();
        bool IsVisible();
        void Destroy();
        void Init();
        PanelLayer GetPanelLayer();
        PanelType GetPanelType();
        void SetCanvasOrder(int order);
    }
}
