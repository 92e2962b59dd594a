/// <summary>
/// BinaryHeap的元素：排序与查找
/// </summary>
public interface ICompareFind
{
	/// <summary>
	/// Positive means this belongs nearer the top of a BinaryHeap than obj.
	/// </summary>
	int CompareTo(object obj);
	bool FindTo(object obj);
}
