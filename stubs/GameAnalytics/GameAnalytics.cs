// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): prints each design event it is sent.
using System;
using System.Globalization;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void Initialize() { }

        public static void NewDesignEvent(string eventName) => Console.WriteLine("GameAnalytics: " + eventName);

        public static void NewDesignEvent(string eventName, float eventValue) =>
            Console.WriteLine("GameAnalytics: " + eventName + " " + eventValue.ToString(CultureInfo.InvariantCulture));
    }
}
