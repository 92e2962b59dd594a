/*
 * Two bubble kinds; Cat, value 0, is the default.
 */
namespace DaldeTro
{
    public enum BubbleType
    {
        Cat,
        RubbishBin,
    }
}
