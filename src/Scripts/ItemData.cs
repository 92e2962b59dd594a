/// <summary>
/// 存档里的一个勾爪格子
/// </summary>
public class ItemData
{
    public int Index;
    public int Level;

    public ItemData(int index, int level)
    {
        Index = index;
        Level = level;
    }
}

/// <summary>
/// 拼图的存档初值，与ChipState.Locked相同
/// </summary>
public enum ClawEuipState
{
    NotClaim = 0,
}
