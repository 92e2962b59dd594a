/// <summary>
/// 游戏流程状态；未开局、等待中都是Waiting
/// </summary>
public enum GameState
{
    Waiting,
    IDLE = Waiting,
    Preparing = Waiting,
    Running,
    Pause,
}
