/// <summary>
/// 投放到娃娃机里的物体种类
/// </summary>
public enum DollType
{
    Normal,
    Rare,
    Piece,
    Egg,
    /// <summary>
    /// GoldItem through HandAttackDownItem pair by name with the eight BuffType members but in a
    /// different order, so their numbers do not line up.
    /// </summary>
    GoldItem,
    BombItem,
    FrozenHandItem,
    DollSpeedDownItem,
    ShrinkItem,
    EnlargeItem,
    HandPowerUpItem,
    HandAttackDownItem,
}

public enum DollState
{
    Normal,
    Catched,
    Droped,
}
