/*
 * Keeps a binary heap in a List, where slot i has children 2i+1 and 2i+2 and no parent compares
 * below its children by T's CompareTo, so getTop returns the item that compares greatest. push
 * appends and sifts up. pop swaps the root with the last slot, removes it and sifts down. delete
 * finds an item with FindTo instead of by order. Subclasses work on _dataArray directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class BinaryHeap<T> where T : ICompareFind
{
	protected List<T> _dataArray = new List<T>();

	public BinaryHeap()
	{
	}

	public BinaryHeap(T[] a)
	{
		if (a.Length > 0)
		{
			for (int i = 0; i < a.Length; ++i)
			{
				_dataArray.Add(a[i]);
			}
			// Bottom-up build: sift down each parent, from the last one at (n-2)/2 back to the
			// root. With one item, (1-2)/2 truncates to 0, so only the root is visited.
			for (int index = (a.Length - 2) / 2; index >= 0; --index)
			{
				_adjustDown(index);
			}
		}
	}

	public void push(T a)
	{
		_dataArray.Add(a);
		_adjustUp(_dataArray.Count - 1);
	}

	public void pop()
	{
		int count = _dataArray.Count;
		if (count > 0)
		{
			T temp = _dataArray[0];
			// Moving the last item into the root keeps the tree complete, and removing from the
			// end of the List shifts nothing.
			_dataArray[0] = _dataArray[count - 1];
			_dataArray[count - 1] = temp;
			_dataArray.RemoveAt(count - 1);
			_adjustDown(0);
		}
		else
		{
			HDebug.LogError("BinaryHeap: 重复清空Heap.");
		}
	}

	public bool delete(T a)
	{
		int count = _dataArray.Count;
		bool flag = false;
		for (int i = 0; i < _dataArray.Count; ++i)
		{
			if (_dataArray[i].FindTo(a) == true)
			{
				T temp = _dataArray[i];
				_dataArray[i] = _dataArray[count - 1];
				_dataArray[count - 1] = temp;
				_dataArray.RemoveAt(count - 1);
				count--;
				flag = true;
				break;
			}
		}
		if (flag == true)
		{
			// The item moved into the hole may belong higher or lower, so heap order is rebuilt
			// over the whole list. When count falls to 0 the start index is -1 and the loop is
			// skipped.
			for (int index = (count - 2) / 2; index >= 0; --index)
			{
				_adjustDown(index);
			}
		}
		else
		{
			HDebug.LogError("BinaryHeap: 删除不存在的item.");
		}
		return flag;
	}

	public T getTop()
	{
		if (_dataArray.Count == 0)
			return default(T);
		return _dataArray[0];
	}

	public bool isEmpty()
	{
		if (_dataArray.Count > 0)
			return false;
		return true;
	}

	public virtual void print()
	{
		HDebug.Log("-------------Heap data-------------");
		for (int i = 0; i < _dataArray.Count; ++i)
		{
			HDebug.Log(i + ": " + _dataArray[i]);
		}
		HDebug.Log("-------------Heap data-------------");
	}

	protected void _adjustDown(int Parent)
	{
		int Child = Parent * 2 + 1;
		while (Child < _dataArray.Count)
		{
			if (Child + 1 < _dataArray.Count)
			{
				// Take the larger child, so the one swapped up also dominates its sibling.
				if (_dataArray[Child].CompareTo(_dataArray[Child + 1]) < 0)
				{
					Child++;
				}
			}
			if (_dataArray[Child].CompareTo(_dataArray[Parent]) > 0)
			{
				T temp = _dataArray[Child];
				_dataArray[Child] = _dataArray[Parent];
				_dataArray[Parent] = temp;
				Parent = Child;
				Child = Parent * 2 + 1;
			}
			else
			{
				break;
			}
		}
	}

	protected void _adjustUp(int Child)
	{
		int Parent = (Child - 1) / 2;
		while (Child > 0)
		{
			if (_dataArray[Parent].CompareTo(_dataArray[Child]) < 0)
			{
				T temp = _dataArray[Child];
				_dataArray[Child] = _dataArray[Parent];
				_dataArray[Parent] = temp;
				Child = Parent;
				Parent = (Child - 1) / 2;
			}
			else
			{
				break;
			}
		}
	}
}
