/*
 * Red point kinds and two callback contracts: ITipsCallBack for pop up tips and red points, and
 * IDailyRefresh, declared outside the namespace, for the day change.
 */
namespace DaldeTro
{
    /// <summary>
    /// 红点
    /// </summary>
    public enum RedPointType
    {
        MenuBtn,
        TaskBtn,
        LotteryBtn,
        MachineBtn,
        ShopBtn,
        ShopAdsBtn,
    }

    /// <summary>
    /// TipsManager按方法名通知
    /// </summary>
    public interface ITipsCallBack
    {
        void OnPopUpTipsShow(MainPanel.PopUpTipsType type);
        void OnPopUpTipsHide(MainPanel.PopUpTipsType type);
        void RedPointSet(RedPointType type, bool active);
    }
}

/// <summary>
/// 跨天刷新，TimeDataManager按方法名通知
/// </summary>
public interface IDailyRefresh
{
    void OnDailyRefresh();
}
