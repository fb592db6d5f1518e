/// <summary>
/// Holds the two string values that name a button's down and up states.
/// </summary>
public class BMButtonStates
{
    public static string DOWN_STATE = "down";
    public static string UP_STATE = "up";
}
