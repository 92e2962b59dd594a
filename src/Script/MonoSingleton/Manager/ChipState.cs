/// <summary>
/// 拼图状态，以int存档
/// </summary>
public enum ChipState
{
    Locked = 0,
    ToUnlock = 1,
    Unlock = 2,
}

/// <summary>
/// 强化勾爪的特殊技能，数值即ClawsEnhance.json的skill
/// </summary>
public enum EnhanceSkillType
{
    RareDoll = 1,
    BuffDollLastTime = 2,
    DeBuffDollLastTime = 3,
}
