using System;

/// <summary>
/// Unix time: whole seconds (or milliseconds) since 1970-01-01 00:00:00 UTC.
/// </summary>
public static class Epoch
{
    private static readonly DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Now, in whole seconds.
    /// </summary>
    public static int Current()
    {
        return ConvertToUnixTimestamp(DateTime.UtcNow);
    }

    /// <summary>
    /// Now, in milliseconds (with the fraction).
    /// </summary>
    public static double CurrentMilliSec()
    {
        return (DateTime.UtcNow - origin).TotalMilliseconds;
    }

    /// <summary>
    /// The UTC time of a timestamp in seconds; callers turn it to local time themselves.
    /// </summary>
    public static DateTime ConvertFromUnixTimestamp(int timestamp)
    {
        return origin.AddSeconds(timestamp);
    }

    /// <summary>
    /// Whole seconds, rounded down. A date of unspecified kind is taken as local time.
    /// </summary>
    public static int ConvertToUnixTimestamp(DateTime date)
    {
        return (int)Math.Floor((date.ToUniversalTime() - origin).TotalSeconds);
    }
}
