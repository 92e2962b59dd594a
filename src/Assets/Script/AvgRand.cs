/// <summary>
/// 在[min, max)里平均分段，每段随机取一个，得到count个不重复的数
/// </summary>
public static class AvgRand
{
    /// <summary>
    /// E.g. 0, 10, 4: step 2.5 gives slices [0,2), [2,5), [5,7), [7,10). A slice that truncates to
    /// empty yields its start, so values can repeat when count exceeds max - min.
    /// </summary>
    public static int[] Rand(int min, int max, int count)
    {
        int[] result = new int[count];
        float step = (float)(max - min) / count;
        for (int i = 0; i < count; i++)
        {
            int from = min + (int)(step * i);
            int to = min + (int)(step * (i + 1));
            result[i] = UnityEngine.Random.Range(from, to > from ? to : from + 1);
        }
        return result;
    }
}
