/// <summary>
/// 数值配置
/// </summary>
public static class CommonValues
{
    //体力
    public static readonly int m_iPowerCosume = 5;
    /// <summary>
    /// All fields are static readonly, not const, so their values are read at run time rather than
    /// copied into other assemblies at build time.
    /// </summary>
    public static readonly int m_iPowerRecoverMax = 30;
    /// <summary>
    /// With 5 spent per game and a cap of 30, a full bar pays for 6 games.
    /// </summary>
    public static readonly float m_fPowerRecoverTimeS = 300f;

    //勾爪
    public static readonly int m_iHandMaxLevel = 12;
    public static readonly float m_fHandOffset = 0.6f;
    public static readonly int s_iBaseAttak = 10;

    //稀有娃娃持续时间（秒）
    public static readonly float s_fRareDollLastTime = 10f;

    //广告：每几局出现一次
    public static readonly int s_iAdsGetRareInterval = 3;
    public static readonly int s_iAdsTryClawInterval = 3;
    //结算：每几局一次暴击奖励
    public static readonly int s_iCriticalSettleInterval = 3;

    //每日次数
    public static readonly int s_iDailyFreeLotteryTimes = 1;
    public static readonly int s_iDailyAdsLotteryTimes = 3;
    public static readonly int s_iDailyAdsPowerTimes = 5;
    public static readonly int s_iDailyAdsRareDollsTimes = 3;
    public static readonly int s_iDailyAdsTryClawsTimes = 3;
    public static readonly int s_iDailyShopADTimes = 3;
    public static readonly int s_iDailyPieceNum = 5;
    public static readonly int s_iDailyRareDollNum = 5;
    public static readonly int s_iDailyEggNum = 1;

    //展览馆收益
    public static readonly int s_iDoubleEarnTime = 60;
    public static readonly int s_iMaxEarnHours = 5;
    public static readonly int s_iMultiEarnNum = 5;
}
