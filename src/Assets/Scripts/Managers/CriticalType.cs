/*
 * Crit levels for a bought claw, in rising order None (0), Small (1), Big (2).
 */
namespace RalriDor
{
    /// <summary>
    /// 购买勾爪时的暴击：无、+1级、+2级
    /// </summary>
    public enum CriticalType
    {
        None,
        Small,
        Big,
    }
}
