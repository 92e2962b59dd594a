/// <summary>
/// 飘字的货币图标
/// </summary>
public enum MoneyType
{
    /// <summary>
    /// UIFlyText shows Coin with the Gold sprite; others by name.
    /// </summary>
    Coin,
    Diamond,
    Power,
}
