/// <summary>
/// Singleton with its own InnerTimer, reachable only through a cast to ITimerManager.
/// </summary>
public class GameTimerManager : Singleton<GameTimerManager>,ITimerManager
{
	InnerTimer inner = new InnerTimer();

	InnerTimer ITimerManager.GetInnerTimer()
	{
		return inner;
	}
}
