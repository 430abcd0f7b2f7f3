/*
 * Turns an event name and key/value pairs into one design-event id and sends it, optionally with a
 * float value.
 */
using System.Collections.Generic;
using System.Linq;
using GameAnalyticsSDK;

// Sends the game's events to GameAnalytics as design events: "name:key=value:key=value".
static class AnalyticsSystem
{
    public static void SendEvent(string eventName, params KeyValuePair<string, object>[] parameters)
    {
        GameAnalytics.NewDesignEvent(GetEventId(eventName, parameters));
    }

    public static void SendEvent(string eventName, KeyValuePair<string, object>[] parameters, float value)
    {
        GameAnalytics.NewDesignEvent(GetEventId(eventName, parameters), value);
    }

    private static string GetEventId(string eventName, KeyValuePair<string, object>[] parameters)
    {
        // A null array and an empty one, from a params call with no pairs, both give the bare
        // name; ("product_scanned", vehicle=X, scan_type=manual) gives
        // "product_scanned:vehicle=X:scan_type=manual".
        if (parameters == null)
        {
            return eventName;
        }
        return string.Join(":", new[] { eventName }.Concat(parameters.Select(parameter => parameter.Key + "=" + parameter.Value)));
    }
}
