/// <summary>
/// Five claw phases; Free, value 0, is the default.
/// </summary>
public enum HandState
{
    Free,
    MoveDown,
    Holding,
    Catching,
    MoveBack,
}
