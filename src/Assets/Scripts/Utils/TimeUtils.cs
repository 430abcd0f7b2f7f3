/*
 * Formats seconds as minutes:ss.mmm and drops sub-millisecond parts; for example, 75.5 becomes
 * 1:15.500.
 */
using System;
using Utils;

public static class TimeUtils
{
    public static string SecondsToMinutesSecondsMillisecondsString(this float seconds)
    {
        var timespan = new TimeSpan(0, 0, 0, 0, (int)(seconds * 1000));
        return $"{(int)timespan.TotalMinutes}:{timespan.Seconds:00}.{timespan.Milliseconds:000}";
    }
}
