// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications): prints each notification scheduled
// and keeps the schedule in notifications.json in the data folder.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon
    {
        Star
    }

    public static class NotificationManager
    {
        static string FilePath => Path.Combine(Application.DataPath, "notifications.json");

        /// <summary>
        /// smallIconColor is ignored here, while the plugin uses it to tint the notification's
        /// small icon; no notification is shown, only the entry in notifications.json and the
        /// printed line.
        /// </summary>
        public static void SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
        {
            var scheduled = File.Exists(FilePath) ? JArray.Parse(File.ReadAllText(FilePath)) : new JArray();
            scheduled.Add(new JObject
            {
                ["title"] = title,
                ["message"] = message,
                ["delaySeconds"] = delay.TotalSeconds,
                ["icon"] = smallIcon.ToString()
            });
            File.WriteAllText(FilePath, scheduled.ToString());
            Console.WriteLine("Notification in " + delay.TotalHours.ToString("0.##", CultureInfo.InvariantCulture) + " h: " + title + ": " + message);
        }

        /// <summary>
        /// Unlike the plugin, which cancels the notifications scheduled on the device, this only
        /// empties the stored schedule to an empty JSON array.
        /// </summary>
        public static void CancelAll() => File.WriteAllText(FilePath, "[]");
    }
}
