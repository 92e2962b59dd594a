/*
 * Singleton owning a separate InnerTimer, reachable only through a cast to ITimerManager.
 */
using UnityEngine;

public class TimerManager : Singleton<TimerManager>,ITimerManager
{
	InnerTimer inner = new InnerTimer();

	InnerTimer ITimerManager.GetInnerTimer()
	{
		return inner;
	}
}
