/// <summary>
/// Anything that hands out an InnerTimer through its one method.
/// </summary>
public interface ITimerManager
{
	InnerTimer GetInnerTimer();
}
