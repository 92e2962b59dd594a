/// <summary>
/// DataManager里每一项整数数据，名字即存档的key
/// </summary>
public enum ValueType
{
    /// <summary>
    /// Saves key on the names, so renaming a member orphans its saved entry, while reordering
    /// members only changes their numbers.
    /// </summary>
    Level,
    Diamond,
    Power,
    GetPowerByADTimes,
    ClawsEnhanceLV,
    MachineChipsNum,
    CurMachineKey,
    RewardEnergy,
    FreeLottery,
    AdsLottery,
    ShopADTimes,
    AdsGetRareDoll,
    AdsTryClaw,
    DoubleCatGoldMinutes,
    Mission,
    GuideFlag,
    LastPieceNum,
    LastRareDollNum,
    LastEggNum,
    HasEgg,
    FirstEgg,
    ChipState,
    MachineLV,
    DollsSkin,
    AllMissionData,
    Items,
    Keys,
}

/// <summary>
/// 大数值：金币/展览馆收益
/// </summary>
public enum BigValueType
{
    Money,
    CatEarn,
}
