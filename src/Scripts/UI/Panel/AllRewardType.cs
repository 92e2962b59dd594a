/*
 * Four reward kinds, numbered 0 for Gold to 3 for Piece.
 */
namespace DaldeTro
{
    /// <summary>
    /// 奖励界面显示的奖励种类
    /// </summary>
    public enum AllRewardType
    {
        Gold,
        Diamond,
        Power,
        Piece,
    }
}
