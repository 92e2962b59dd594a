/*
 * Defines the scheduled callback and the heap that runs it. AsyncTaskBase holds a due flag (a time
 * in milliseconds or a frame count), an interval, a loop count, a sequence id and an owner.
 * CompareTo is reversed, so the max-heap base keeps the smallest due flag on top, and FindTo
 * matches on sequence. AsyncTaskHeap.Update runs each due task in turn and pushes looping ones
 * back.
 */
using UnityEngine;
/// <summary>
/// 异步任务。
/// </summary>
public class AsyncTaskBase : ICompareFind
{
	public AsyncTaskBase(int curFlag,int interval,int loopCount,int sequence,AsyncTaskCB action, object obj)
	{
		m_executeFlag = curFlag + interval;
		m_interval = interval;
		m_loopCount = loopCount;
		m_sequence = sequence;
		m_action = action;
		m_belongObj = obj;
	}
	public object GetBelongObj(){
		return m_belongObj;
	}
	/// <summary>
	/// Execute decrements a positive count before this check, so loopCount n gives n runs and 0
	/// gives one run. A negative count never ends.
	/// </summary>
	public bool IsLoop()
	{
		if (m_loopCount > 0)
		{
			return true;
		}
		else if (m_loopCount == 0)
		{
			return false;
		}
		else
		{
			return true;
		}
	}

	public void Execute ()
	{
		if (m_action != null)
		{
			m_action(m_sequence);
		}
		if (m_loopCount > 0)
			m_loopCount--;
	}

	public void UpdateExecuteFlag ()
	{
		// Advances from the previous due flag, not from the current time, so one late Update runs
		// a looping task until it catches up. With flag 600, interval 100 and curTime 850, it runs
		// for 600, 700 and 800.
		m_executeFlag += m_interval;
	}

	public int GetExecuteFlag ()
	{
		return m_executeFlag;
	}

	public bool IsSequenceMatched(int sequence)
	{
		return m_sequence == sequence;
	}

	public int CompareTo (object obj)
	{
		AsyncTaskBase heapItem = obj as AsyncTaskBase;
		if (m_executeFlag > heapItem.GetExecuteFlag ()) return -1;
		else if (m_executeFlag < heapItem.GetExecuteFlag ()) return 1;
		else return 0;
	}

	public bool FindTo (object obj)
	{
		return m_sequence == (obj as AsyncTaskBase).m_sequence;
	}

	private int m_loopCount;
	private int m_sequence;
	private int m_executeFlag;
	private int m_interval;
	private AsyncTaskBase.AsyncTaskCB m_action;
	private object m_belongObj;
	public delegate  void AsyncTaskCB (int sequence);

}

/// <summary>
/// 异步任务heap。
/// </summary>
public class AsyncTaskHeap : BinaryHeap<AsyncTaskBase>
{
	/// <summary>
	/// Remove clears this when asked for the task now running. A callback that removes its own task
	/// therefore stops the push back.
	/// </summary>
	private AsyncTaskBase m_executingTask;//正在执行的节点

	public void Update (int curTime)
	{
		AsyncTaskBase item = getTop ();//容器顶部节点
		while (item != null && item.GetExecuteFlag () <= curTime)
		{
			pop ();//顶部元素弹出容器
			m_executingTask = item;
			item.Execute ();//节点执行

			if (item.IsLoop () && m_executingTask == item)//节点是否循环且执行时未被删除，循环就加入容器
			{
				item.UpdateExecuteFlag ();//下一次执行的时间
				push (item);
			}
			m_executingTask = null;

			item = getTop();
		}
	}

	/// <summary>
	/// 从容器中删除任务。
	/// </summary>
	/// <returns>The remove.</returns>
	/// <param name="sequence">Sequence.</param>
	/// <param name="bInvoke">If set to <c>true</c> b invoke.</param>
	public AsyncTaskBase Remove (int sequence, bool bInvoke)
	{
		for (int i = 0; i < _dataArray.Count; i++)
		{
			if (_dataArray[i].IsSequenceMatched(sequence))
			{
				AsyncTaskBase task = _dataArray[i];
				if (bInvoke)
				{
					// An invoked run counts against the loop count like a normal run.
					task.Execute();
				}
				delete(task);
				return task;
			}
		}
		if (m_executingTask != null && m_executingTask.IsSequenceMatched(sequence))
		{
			AsyncTaskBase task = m_executingTask;
			m_executingTask = null;
			return task;
		}
		return null;
	}

	public void Clear ()
	{
		_dataArray.Clear();
		m_executingTask = null;
	}
}
