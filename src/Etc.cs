/// <summary>
/// Small shared types.
/// </summary>
public static class Etc
{
    /// <summary>
    /// A callback with no arguments, e.g. "animation done".
    /// </summary>
    public delegate void Action();
}
