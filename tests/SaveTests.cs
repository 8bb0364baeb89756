/*
 * Checks the save cycle: when a purchase writes the encoded save string to PlayerPrefs, how often
 * it is rewritten, and what the next start reads back. That includes several serialized objects,
 * offline earnings paid from server time, the export reminder, saves that fail to load, and the
 * debug keys. Restart starts the game again on the same PlayerPrefs. Its first callback changes
 * harness settings, such as the server time, before the new start. Its built callback hooks the
 * freshly built scene.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

public class SaveTests : World
{
    /// <summary>
    /// The first enterprise, the hot dog stand, bought through "Enterprise 1/BuyButton".
    /// </summary>
    static CapEnterprise HotDogs { get { return CapGameManager.instance.enterprises[0]; } }

    /// <summary>A second object that rides in the save, after the battle's.</summary>
    static SerializedObject AddSavedObject()
    {
        // Keeps only the first entry the array had and appends the new object. It must run before
        // the game saves or loads, so that both objects take part.
        var game = CapGameManager.instance;
        var extra = game.gameObject.AddComponent<SerializedObject>();
        game.loadSaveSerializeObjects = new[] { game.loadSaveSerializeObjects[0], extra };
        return extra;
    }

    [Fact]
    public void TheGameIsSavedAtMostEveryTenSecondsAndTheNextStartLoadsIt()
    {
        StartMain(() => AddSavedObject().serializedData = "second");
        CapGameManager.AddMoney(100);
        Do("tap Enterprise 1/BuyButton");
        // The first purchase writes a save within two frames.
        Frames(2);
        var saved = PlayerPrefs.GetString("SaveString");
        Assert.NotEqual("", saved);
        Do("tap Enterprise 1/BuyButton");
        // A second purchase five seconds later does not rewrite the save. After 10.5 seconds in
        // all, the save has changed.
        Seconds(5);
        Assert.Equal(saved, PlayerPrefs.GetString("SaveString"));
        Seconds(5.5f);
        Assert.NotEqual(saved, PlayerPrefs.GetString("SaveString"));

        string first = null, second = null;
        Restart(built: () =>
        {
            // Hooked on the rebuilt scene before its load, so each object's loaded data is
            // captured.
            CapGameManager.instance.loadSaveSerializeObjects[0].DeserializeEvent += (sender, data) => first = data;
            AddSavedObject().DeserializeEvent += (sender, data) => second = data;
        });
        // Each object gets its own data: the first's does not contain the second's, and the
        // second's begins with its own text and a newline.
        Assert.DoesNotContain("second", first);
        Assert.StartsWith("second\n", second);
        // Three stands: the starting one plus two bought. Money is 100 minus the two prices 4.28
        // and 4.58, compared to zero decimal places.
        Assert.Equal(3, (int)HotDogs.quantity);
        Assert.Equal(100 - 4.28 - 4.58, CapGameManager.money, 0);
        // Loading a save goes to the startup screen instead of the intro story.
        Assert.True(CapGameManager.instance.startupContainer.activeInHierarchy);
        Assert.False(CapGameManager.instance.introStoryContainer.activeInHierarchy);
    }

    [Fact]
    public void TimeAwayIsPaidOnTheNextStartWithServerTimeOnly()
    {
        StartMain();
        CapGameManager.AddMoney(1000);
        Do("tap UpgradesButton");
        // A manager keeps the hot dog stand earning while the player is away.
        Do("tap Hot Dog Stand Manager/BuyButton");
        Frames(2);
        var money = (double)CapGameManager.money;
        // The server clock moves on an hour. Between 3600 and 3610 is credited, shown as a message
        // that starts "Crediting $3,6".
        Restart(() => serverTime = serverTime.AddHours(1));
        Assert.Equal("Welcome Back!", Text("TimeOfflineOverlay/Title"));
        Assert.Contains("Crediting $3,6", Text("TimeOfflineOverlay/Message"));
        Assert.InRange((double)CapGameManager.money - money, 3600, 3610);
        Do("tap TimeOfflineOverlay/CloseButton");
        Assert.False(CapGameManager.instance.timeOfflineOverlay.activeSelf);

        // Scheduling a save and waiting 11 seconds lets the throttled save store the newer time.
        CapGameManager.ScheduleSave();
        Seconds(11);
        money = (double)CapGameManager.money;
        // When the time server does not answer, the title says it is unavailable and nothing is
        // credited for the two hours.
        Restart(() => { serverTime = serverTime.AddHours(2); timeServerAnswers = false; });
        Assert.Equal("Time Server Unavailable!", Text("TimeOfflineOverlay/Title"));
        Assert.InRange((double)CapGameManager.money - money, -20, 0);
    }

    [Fact]
    public void TheExportReminderShowsOnceAfterHalfAnHourExceptOnMobile()
    {
        StartMain();
        Do("tap CloseButton");
        // Half an hour in one frame, with one fixed step.
        Engine.maximumDeltaTime = Time.fixedDeltaTime = 2000;
        try
        {
            // Just past the half hour that the reminder waits for.
            player.Step(1801);
            Assert.True(CapGameManager.instance.exportReminder.activeInHierarchy);
            Assert.Equal(1, PlayerPrefs.GetInt("hasExportReminderShown"));

            // Wiping PlayerPrefs clears the hasExportReminderShown flag, so only the Android
            // platform can keep the reminder from showing after the reload.
            PlayerPrefs.DeleteAll();
            Engine.platform = RuntimePlatform.Android;
            Application.LoadLevel(Application.loadedLevelName);
            Frames(1);
            WaitLoaded();
            Do("tap CloseButton");
            player.Step(1801);
            Assert.False(CapGameManager.instance.exportReminder.activeInHierarchy);
        }
        finally { Engine.maximumDeltaTime = 1f / 3; Time.fixedDeltaTime = 0.02f; }
    }

    [Theory]
    [InlineData("not hex at all")]
    [InlineData("4656")]
    public void ASaveThatCannotBeReadShowsTheErrorAndStopsSaving(string save)
    {
        PlayerPrefs.SetString("SaveString", save);
        StartMain();
        Assert.Equal("Error Loading Game", Text("ConfirmationOverlay/Title"));
        // The game starts fresh with one stand, and saving stays off, so a purchase leaves the bad
        // string untouched.
        Assert.Equal(1, (int)HotDogs.quantity);
        CapGameManager.AddMoney(10);
        Do("tap Enterprise 1/BuyButton");
        Seconds(1);
        Assert.Equal(save, PlayerPrefs.GetString("SaveString"));
        Do("tap ConfirmButton");
        // Confirm puts the error text on the clipboard. For the hex string that text names 'ab'.
        Assert.Contains(save == "4656" ? "'ab'" : "DECODING FAILURE!", Do("clip"));
    }

    [Fact]
    public void ASaveThatBreaksOffAfterItsUpgradesKeepsOneOfEachUpgrade()
    {
        StartMain();
        var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        var lines = ((string)typeof(CapGameManager).GetMethod("Serialize", flags).Invoke(CapGameManager.instance, null)).Split('\n');
        lines[18] = "not a manager|";
        PlayerPrefs.SetString("SaveString", (string)typeof(CapGameManager).GetMethod("Encode", flags).Invoke(null, new object[] { string.Join("\n", lines) }));
        Restart();
        Assert.Equal("Error Loading Game", Text("ConfirmationOverlay/Title"));
        Do("tap CancelButton");
        Do("tap UpgradesButton");
        Do("tap CashUpgradesButton");
        // The upgrades read before the break are kept without duplicates: there is exactly one
        // "Hot Dog Stand Boost" in the cash upgrades list.
        Assert.Single(CapGameManager.instance.genericOverlay.GetComponent<GenericOverlay>().scrollingList.scrollingItems, i => i.name == "Hot Dog Stand Boost");
    }

    [Fact]
    public void DebugKeysWorkOnlyWhenSwitchedOnAndTSwitchesTheView()
    {
        StartMain();
        Do("key Space");
        // With debug keys off, Space adds nothing. Once they are on, Space adds 10 money and T
        // changes the view mode.
        Assert.Equal(0, (double)CapGameManager.money);
        CapGameManager.instance.debugKeys = true;
        Do("key Space");
        Assert.Equal(10, (double)CapGameManager.money);
        var mode = ViewManager.instance.GetMode();
        Do("key T");
        Assert.NotEqual(mode, ViewManager.instance.GetMode());
    }
}
