/*
 * Runs callbacks on two clocks: milliseconds summed from Time.deltaTime, and a count of Update
 * calls. Each clock has its own AsyncTaskHeap ordered by due value. Both share one sequence
 * counter, so every returned id is unique. Per-owner dictionaries map the owner object to its
 * sequence ids so all of its tasks can be removed together. Update must be called once per frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class InnerTimer
{
	private AsyncTaskHeap m_timerTaskHeap;
	private AsyncTaskHeap m_frameTaskHeap;

	//任务管理
	private Dictionary<object, List<int>> m_timerSeqDic;
	private Dictionary<object, List<int>> m_frameSeqDic;

	/// <summary>
	/// Pre-incremented, so the first id is 1 and a handle of 0 can mean none.
	/// </summary>
	private int m_currentSequence;
	private int m_curTime;
	/// <summary>
	/// Kept as a double so each frame's fraction of a millisecond adds up instead of being
	/// truncated away.
	/// </summary>
	private double m_dCurTime;
	private int m_curFrame;

	public InnerTimer ()
	{
		m_timerTaskHeap = new AsyncTaskHeap ();
		m_frameTaskHeap = new AsyncTaskHeap ();
		m_timerSeqDic = new Dictionary<object, List<int>> ();
		m_frameSeqDic = new Dictionary<object, List<int>> ();
	}

	/// <summary>
	/// 每帧主更新,TaskHeap最顶部最先执行到时间的节点，执行一次。直到没有符合条件的节点。
	/// </summary>
	public void Update ()
	{
		// Due tasks run against the clock as it was before this frame's advance. A timer added at
		// m_curTime 500 with time 100 is due at 600 and runs in the first Update that starts with
		// m_curTime at 600 or more.
		m_timerTaskHeap.Update (m_curTime);
		m_frameTaskHeap.Update (m_curFrame);
		m_dCurTime += Time.deltaTime * 1000;
		m_curTime = (int)m_dCurTime;
		m_curFrame++;
	}

	#region Timer
	/// <summary>
	/// Adds the timer.
	/// </summary>
	/// <returns>The timer.</returns>
	/// <param name="obj">任务所属对象</param>
	public int AddTimer (int time, int loop, AsyncTaskBase.AsyncTaskCB onTimeUpHandler, object obj)
	{
		//时间检查
		HDebug.Assert (time > 30,"time too short!");
		//dic大小检查
		HDebug.Assert (m_timerSeqDic.Count <= 20,"Dic的key过多");
		//某个类的obj不能为null
		HDebug.Assert (obj != null,"obj 不能为null");

		m_currentSequence++;
		// loop 0 or 1 gives one run, n > 1 gives n runs, and a negative value repeats until the
		// timer is removed.
		m_timerTaskHeap.push (new AsyncTaskBase (m_curTime, time, loop, m_currentSequence, onTimeUpHandler,obj));

		// The owner's list keeps the sequence after the task finishes. Removing it later only
		// finds nothing in the heap.
		if (m_timerSeqDic.ContainsKey (obj))
		{
			m_timerSeqDic [obj].Add (m_currentSequence);
		}
		else
		{
			m_timerSeqDic.Add (obj, new List<int> ());
			m_timerSeqDic [obj].Add (m_currentSequence);
		}

		return m_currentSequence;
	}

	public void RemoveTimer (int sequence, bool bInvoke = false)
	{
		// With bInvoke the callback runs once before removal. The sequence leaves the owner's list
		// only if the heap still held the task or it was the task executing.
		AsyncTaskBase task = m_timerTaskHeap.Remove (sequence, bInvoke);
		if (task != null)
		{
			List<int> list = null;
			if (m_timerSeqDic.TryGetValue (task.GetBelongObj (), out list))
			{
				list.Remove (sequence);
			}
		}
	}

	public  void RemoveTimer (ref int sequence, bool bInvoke = false)
	{
		// A handle of zero or below counts as already cleared. Otherwise the caller's variable is
		// zeroed after removal.
		if (sequence > 0)
		{
			RemoveTimer (sequence, bInvoke);
			sequence = 0;
		}
	}

	public  void RemoveTimersByClass (object obj)
	{
		List<int> list = null;
		if (m_timerSeqDic.TryGetValue (obj, out list))
		{
			for (int i = 0; i < list.Count; i++)
			{
				m_timerTaskHeap.Remove (list [i], false);
			}
			m_timerSeqDic.Remove (obj);
		}
		else
		{
			HDebug.Log ("未能移除任何timer, 对应obj的所有timer已经移除。");
		}
	}

	public void RemoveAllTimer ()
	{
		m_timerSeqDic.Clear ();
		m_timerTaskHeap.Clear ();
	}
	#endregion

	/// <summary>
	/// 任务。每隔一定帧数执行一次。
	/// </summary>
	/// <returns>The frame task.</returns>
	/// <param name="intervalFrame">IntervalFrame.</param>
	/// <param name="loop">Loop.</param>
	/// <param name="callback">Callback.</param>
	/// <param name="obj">Object.</param>
	public int AddFrameTask (int intervalFrame, int loop, AsyncTaskBase.AsyncTaskCB callback, object obj)
	{
		//实时性检查
		HDebug.Assert (intervalFrame > 0,"delayFrame 小于等于0");
		//dic大小检查
		HDebug.Assert (m_frameSeqDic.Count <= 20,"Dic的key过多");
		//某个类的obj不能为null
		HDebug.Assert (obj != null,"obj 不能为null");

		m_currentSequence++;
		// Due at m_curFrame plus intervalFrame, counted in Update calls.
		m_frameTaskHeap.push (new AsyncTaskBase (m_curFrame, intervalFrame, loop, m_currentSequence, callback,obj));

		if (m_frameSeqDic.ContainsKey (obj))
		{
			m_frameSeqDic [obj].Add (m_currentSequence);
		}
		else
		{
			m_frameSeqDic.Add (obj, new List<int> ());
			m_frameSeqDic [obj].Add (m_currentSequence);
		}

		return m_currentSequence;
	}

	/// <summary>
	/// Removes the frame task.
	/// </summary>
	/// <param name="taskSeq">Task seq.</param>
	/// <param name="bInvoke">If set to <c>true</c> b invoke.</param>
	public void RemoveFrameTask (int taskSeq, bool bInvoke = false)
	{
		AsyncTaskBase task = m_frameTaskHeap.Remove (taskSeq, bInvoke);
		if (task != null)
		{
			List<int> list = null;
			if (m_frameSeqDic.TryGetValue (task.GetBelongObj (), out list))
			{
				list.Remove (taskSeq);
			}
		}
	}

	/// <summary>
	/// Removes the frame tasks by object.
	/// </summary>
	/// <param name="obj">Object.</param>
	public void RemoveFrameTasksByObject (object obj)
	{
		List<int> list = null;
		if (m_frameSeqDic.TryGetValue (obj, out list))
		{
			for (int i = 0; i < list.Count; i++)
			{
				m_frameTaskHeap.Remove (list [i], false);
			}
			m_frameSeqDic.Remove (obj);
		}
		else
		{
			HDebug.Log ("未能移除任何AsyncTask, 对应obj的所有AsyncTask已经移除。");
		}
	}

	public void RemoveAllAsyncTask ()
	{
		m_frameSeqDic.Clear ();
		m_frameTaskHeap.Clear ();
	}
}
