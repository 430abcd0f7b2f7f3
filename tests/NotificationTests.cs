/*
 * Checks which local notifications the game schedules, in two ways. One test drives the player
 * through a purchase and reads the notifications.json it writes. The other builds the save,
 * vehicle and notification components in-process on one engine object, with the static
 * Application.DataPath pointed at a fresh folder, and destroys the object afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class NotificationTests
{
    [Fact]
    public void BuyingAVehicleReschedulesTheGiftOfTheNextOneAndTheToyReleasesStillToCome()
    {
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }, currency: 9000);
        // A stale entry is written first, so the two-item check shows the file is replaced rather
        // than added to.
        File.WriteAllText(Path.Combine(player.Data, "notifications.json"), "[{\"message\":\"stale\"}]");
        var output = player.Run("wait 8", "down Shop", "up Shop", "wait 3", "down Buy", "up Buy", "wait 1", "down Primary", "up Primary", "wait 5");

        Assert.Contains(" h: Space Explorers: ", output);
        var scheduled = JArray.Parse(File.ReadAllText(Path.Combine(player.Data, "notifications.json")));
        Assert.Collection(scheduled, n => Assert.Contains("Audi R8", (string)n["message"]), n => Assert.Contains("Porsche 911", (string)n["message"]));
        double Hours(int i) => (double)scheduled[i]["delaySeconds"] / 3600;
        // The gift's delay must fall within a day either side of the award time SavedGame writes.
        // The toy release must match its fixed UTC time to within 0.1 h, which is six minutes.
        Assert.InRange(Hours(0), (new DateTime(2029, 12, 31) - DateTime.UtcNow).TotalHours, (new DateTime(2030, 1, 2) - DateTime.UtcNow).TotalHours);
        Assert.Equal((new DateTime(2035, 6, 1, 9, 0, 0, DateTimeKind.Utc) - DateTime.UtcNow).TotalHours, Hours(1), 0.1);
    }

    [Fact]
    public void TheGiftIsTheFirstVehicleForSaleAndItsActionGivesItOnce()
    {
        Application.DataPath = Directory.CreateTempSubdirectory("racer-").FullName;
        var global = new GameObject("Global", typeof(SaveSystem), typeof(VehicleManager), typeof(LocalNotificationManager));
        try
        {
            var save = global.GetComponent<SaveSystem>().SaveFile;
            // An award time an hour in the past makes the gift due now. The fresh save owns no
            // vehicle, so the gift is the first one for sale.
            save._localNotificationManagerSaveData._timeToAwardFreeVehicle = DateTime.Now.AddHours(-1);
            global.GetComponent<VehicleManager>().Initialise(save._vehicleManagerSaveData);
            var notifications = global.GetComponent<LocalNotificationManager>();
            notifications.Initialize(save._localNotificationManagerSaveData);
            var gift = notifications.GetNotificationsToSet().OfType<ReengagmentRewardNotification>().Single();
            Assert.Equal("BMW_M4_Motorsport", gift.VehicleAssetName);

            // The action adds the vehicle and sets the awarded flag, after which no gift is
            // offered again.
            gift.InGamePrimaryButtonAction();
            Assert.Equal(new[] { "BMW_M4_Motorsport" }, save._vehicleManagerSaveData._vehicleSaveData.Select(v => v._vehicleName));
            Assert.True(save._localNotificationManagerSaveData._hasAlreadyAwardedFreeVehicle);
            Assert.Empty(notifications.GetNotificationsToSet().OfType<ReengagmentRewardNotification>());
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(global);
        }
    }
}
