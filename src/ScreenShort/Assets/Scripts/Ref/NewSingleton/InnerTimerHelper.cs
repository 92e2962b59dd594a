/*
 * Extension methods that forward each call to the manager's inner timer. The AddTimer overload
 * without a loop count and AddFrameTask both pass a loop count of 1.
 */
namespace RalriDor
{
	/// <summary>
	/// TimerManager/GameTimerManager的计时器接口
	/// </summary>
	public static class InnerTimerHelper
	{
		public static int AddTimer(this ITimerManager mgr, int time, AsyncTaskBase.AsyncTaskCB cb, object obj)
		{
			return mgr.GetInnerTimer().AddTimer(time, 1, cb, obj);
		}

		public static int AddTimer(this ITimerManager mgr, int time, int loop, AsyncTaskBase.AsyncTaskCB cb, object obj)
		{
			return mgr.GetInnerTimer().AddTimer(time, loop, cb, obj);
		}

		/// <summary>
		/// sequence is passed by ref, so the inner timer can write back to the caller's variable.
		/// </summary>
		public static void RemoveTimer(this ITimerManager mgr, ref int sequence, bool bInvoke = false)
		{
			mgr.GetInnerTimer().RemoveTimer(ref sequence, bInvoke);
		}

		public static int AddFrameTask(this ITimerManager mgr, int intervalFrame, AsyncTaskBase.AsyncTaskCB cb, object obj)
		{
			return mgr.GetInnerTimer().AddFrameTask(intervalFrame, 1, cb, obj);
		}

		public static void Update(this ITimerManager mgr)
		{
			mgr.GetInnerTimer().Update();
		}
	}
}
