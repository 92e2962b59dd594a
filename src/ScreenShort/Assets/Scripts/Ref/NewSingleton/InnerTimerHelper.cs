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

/// <summary>
/// 不引用RalriDor的地方使用，转给RalriDor.InnerTimerHelper
/// </summary>
public static class InnerTimerHelper
{
	public static int AddTimer(ITimerManager mgr, int time, AsyncTaskBase.AsyncTaskCB cb, object obj)
	{
		return RalriDor.InnerTimerHelper.AddTimer(mgr, time, cb, obj);
	}

	public static int AddTimer(ITimerManager mgr, int time, int loop, AsyncTaskBase.AsyncTaskCB cb, object obj)
	{
		return RalriDor.InnerTimerHelper.AddTimer(mgr, time, loop, cb, obj);
	}

	public static void RemoveTimer(ITimerManager mgr, ref int sequence, bool bInvoke = false)
	{
		RalriDor.InnerTimerHelper.RemoveTimer(mgr, ref sequence, bInvoke);
	}

	public static int AddFrameTask(ITimerManager mgr, int intervalFrame, AsyncTaskBase.AsyncTaskCB cb, object obj)
	{
		return RalriDor.InnerTimerHelper.AddFrameTask(mgr, intervalFrame, cb, obj);
	}

	public static void Update(ITimerManager mgr)
	{
		RalriDor.InnerTimerHelper.Update(mgr);
	}
}
