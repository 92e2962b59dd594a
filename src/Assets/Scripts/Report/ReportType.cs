/// <summary>
/// 上报事件，名字即上报的事件名
/// </summary>
public enum ReportType
{
    /// <summary>
    /// The member name itself is the reported event name, so renaming a member changes what is
    /// reported.
    /// </summary>
    GameStart,
    GameSettle,
    ResGain,
    ResGenerate,
    ShowAdv,
    GetClaw,
    MaxClawLevel,
    ClawEnhanceLevel,
    MachineLevel,
    MissionBegin,
    MissionFinished,
    GetBigChest,
    PlayerGuide,
    ShopBuyItem,
    LotteryUsed,
    DailyEggOpen,
}

public enum ResType
{
    Gold,
    Diamond,
    Power,
    Chip,
    MachineChip,
    RareDoll,
    DailyEgg,
}

public enum GainFlag
{
    Game,
    Adv,
    Buy,
    Mission,
    Lottery,
    Collection,
    DailyEgg,
}

public enum ResultFlag
{
    Success,
    Failed,
}

/// <summary>
/// Success is 0, so an AdvResult left at its default reads as Success.
/// </summary>
public enum AdvResult
{
    Success,
    Cancel,
    Invalid,
    UserRefused,
}

public enum AdvState
{
    /// <summary>
    /// None is 0, the value an AdvState field holds before it is set.
    /// </summary>
    None,
    Appear,
    Watched,
}

public enum LotteryType
{
    Free,
    Adv,
}

/// <summary>
/// 商店金币包，与ShopPanel的GoldType一一对应
/// </summary>
public enum ShopItemCode
{
    SmallGold,
    MidGold,
    BigGold,
}

/// <summary>
/// 获得勾爪时的暴击，与CriticalType一一对应
/// </summary>
public enum ClawState
{
    Normal,
    Small,
    Big,
}
