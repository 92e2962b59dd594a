/// <summary>
/// 激励视频广告位，数值即SDK的广告位id
/// </summary>
public enum VideoAdsType
{
    /// <summary>
    /// Ids run from 400001 to 400011 with no gaps, one per slot.
    /// </summary>
    ReLive = 400001,
    TripleSettle = 400002,
    FreeDiamond = 400003,
    FreePower = 400004,
    Lottery = 400005,
    RareDoll = 400006,
    MaxLevelClaw = 400007,
    UnlockClaw = 400008,
    CriticalClaw = 400009,
    EnhanceDouble = 400010,
    BigSettle = 400011,
}

/// <summary>
/// SDK回调的广告事件
/// </summary>
public enum SDKAdsEvent
{
    /// <summary>
    /// Numbered 0 to 4 in this order, so OnClicked is the default value.
    /// </summary>
    OnClicked,
    OnShow,
    OnCancel,
    OnDismiss,
    OnError,
}
