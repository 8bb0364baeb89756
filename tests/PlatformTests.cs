/*
 * Drives the game through the World harness to check behaviour that depends on platform and host:
 * web sign-in, store purchases, the free or paid switch, the server clock, cheat detection, the
 * web domain check and the more-games link. Web tests go through StartWeb, which sets the harness
 * Engine's platform and page URL before StartMain starts the game. Dispose puts the URL back to
 * the value read when the test object was built. Tests act through Do commands such as "tap",
 * "key" and "show", read state from static singletons and PlayerPrefs, and let simulated time pass
 * with Frames and Seconds.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

public class PlatformTests : World
{
    /// <summary>
    /// The page URL the web tests run under. OnTheWebOnlyAnAllowedDomainPlays shows that the game
    /// plays on this host and stops on another one.
    /// </summary>
    const string KongregateUrl = "http://www.kongregate.com/games/studio/tycoon";
    /// <summary>
    /// Read when the test object is constructed, before any test changes it, so Dispose can restore
    /// it.
    /// </summary>
    readonly string startUrl = Engine.absoluteURL;

    /// <summary>
    /// The first enterprise in the manager's list, whose buy button the tests tap as "Enterprise
    /// 1/BuyButton".
    /// </summary>
    static CapEnterprise HotDogs { get { return CapGameManager.instance.enterprises[0]; } }

    public override void Dispose()
    {
        Engine.absoluteURL = startUrl;
        base.Dispose();
    }

    void StartWeb(string url)
    {
        // Platform and URL are set before StartMain, so the sign-in and domain check that run at
        // start already see them.
        Engine.platform = RuntimePlatform.WebGLPlayer;
        Engine.absoluteURL = url;
        StartMain();
    }

    void OpenStore()
    {
        // The store is reached from the upgrades screen, so these two taps must come in this
        // order.
        Do("tap UpgradesButton");
        Do("tap StoreButton");
    }

    [Fact]
    public void OnTheWebTheGameSignsInToKongregateAsAGuest()
    {
        StartWeb(KongregateUrl);
        Assert.True(Kongregate.isKongregateConnected);
        // A guest has user id 0 and the name "Guest", and the page has received the "initialized"
        // statistic with the value 1.
        Assert.Equal(0, Kongregate.instance.userId);
        Assert.Equal("Guest", Kongregate.instance.username);
        Assert.Equal("Welcome Guest!", Text("ConfirmationOverlay/Title"));
        Assert.Contains(new System.Collections.Generic.KeyValuePair<string, int>("initialized", 1), KongregatePage.statistics);
        // A guest saves under the bare key.
        CapGameManager.AddMoney(5);
        Do("tap Enterprise 1/BuyButton");
        // Two frames let the purchase write the save to PlayerPrefs.
        Frames(2);
        Assert.NotEqual("", PlayerPrefs.GetString("SaveString"));
        Assert.Empty(errors);
    }

    [Fact]
    public void ASignInReloadsTheGameForThatUserWhoThenSavesUnderTheirId()
    {
        StartWeb(KongregateUrl);
        // Dismisses the welcome overlay before playing as the guest.
        Do("tap ConfirmButton");
        CapGameManager.AddMoney(5);
        Do("tap Enterprise 1/BuyButton");
        Frames(2);

        // The page signs in user 7. The game reloads for that user, so one frame and then
        // WaitLoaded come before any state is read.
        KongregatePage.SignIn(7, "Ada", "token");
        Frames(1);
        WaitLoaded();
        Assert.Equal(7, Kongregate.instance.userId);
        Assert.Equal("Ada", Kongregate.instance.username);
        Assert.False(ViewManager.instance.fullscreenConfirmationOverlay.gameObject.activeSelf);
        // The guest's game is picked up, and kept from then on under the user's own key.
        Assert.Equal(2, (int)HotDogs.quantity);
        CapGameManager.AddMoney(5);
        Do("tap Enterprise 1/BuyButton");
        Frames(2);
        // The save key is "SaveString" with the user id 7 appended, instead of the bare key the
        // guest used.
        Assert.NotEqual("", PlayerPrefs.GetString("SaveString7"));
        Assert.Empty(errors);
    }

    [Fact]
    public void StoreItemsAskForARatingOrAPurchaseThatStaysUnpaid()
    {
        // Not started on the web, so store items show no kreds icon and purchases go to Unibiller.
        StartMain();
        OpenStore();
        Assert.False(Player.Find("ForwardDay/KredsIcon"));
        var prompts = UniRate.Instance.promptCount;
        Do("tap Rate/BuyButton");
        Assert.Equal(prompts + 1, UniRate.Instance.promptCount);
        Do("tap ForwardDay/BuyButton");
        // The harness records the request but never completes it, so two frames later no
        // forward-day use has been granted.
        Assert.Equal("store.forwardday", Unibiller.requestedPurchases.Last());
        Frames(2);
        Assert.Equal(0, Store.fowardDayUsesAvailable);
    }

    [Fact]
    public void OnTheWebAPurchaseGoesToKongregateAndIsRefused()
    {
        StartWeb(KongregateUrl);
        Do("tap ConfirmButton");
        OpenStore();
        // On the web the item is priced in kreds and the purchase goes to the page, which refuses
        // it. Unibiller's request count and the profit multiplier stay unchanged.
        Assert.True(Player.Find("ProfitMultiplier/KredsIcon"));
        var billed = Unibiller.requestedPurchases.Count;
        Do("tap ProfitMultiplier/BuyButton");
        Assert.Equal("Purchase failed!", Kongregate.status);
        Assert.Equal(billed, Unibiller.requestedPurchases.Count);
        Assert.Equal(1, Store.storePurchaseGlobalMultiplier);
    }

    [Fact]
    public void TheFreeVersionComesFromItsSettingsUntilSetToPaid()
    {
        // The registered settings prefab marks the build as free. The manager reads it, and within
        // one frame no settings component is left in the scene.
        Engine.RegisterPrefab("FreeVsPaidSettings", () =>
        {
            var settings = new GameObject("FreeVsPaidSettings").AddComponent<FreeVsPaidStorageAsset>();
            settings.isFreeVersion = true;
            return settings.gameObject;
        });
        Assert.True(FreeVsPaidManager.isFreeVersion);
        Frames(1);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<FreeVsPaidStorageAsset>());

        // Switching to paid both clears the flag and stores IsUnlockedViaIAP as 1, which the
        // manager created after the Destroy reads back.
        FreeVsPaidManager.SetToPaidVersion();
        Assert.False(FreeVsPaidManager.isFreeVersion);
        // A new manager reads the unlock back from PlayerPrefs.
        UnityEngine.Object.Destroy(GameObject.Find("FreeVsPaidManager"));
        Frames(1);
        Assert.False(FreeVsPaidManager.isFreeVersion);
        Assert.Equal(1, PlayerPrefs.GetInt("IsUnlockedViaIAP"));
    }

    /// <summary>
    /// Polls for at most 3000 frames while the lookup is still connecting, sleeping 2 ms after each
    /// frame so real time also passes. The test fails if the lookup is still connecting after the
    /// last poll.
    /// </summary>
    void WaitForServerTime()
    {
        for (var i = 0; i < 3000 && ServerTime.isConnecting; i++)
        {
            Frames(1);
            System.Threading.Thread.Sleep(2);
        }
        Assert.False(ServerTime.isConnecting);
    }

    [Fact]
    public void ServerTimeComesFromTheTimeServerAndRunsOnFromThere()
    {
        // The time the harness's time server answers with.
        serverTime = new DateTime(2020, 1, 2, 3, 4, 5);
        Make("ServerTime", null, typeof(ServerTime));
        WaitForServerTime();
        Assert.True(ServerTime.isServerTimeAvailable);
        // Now starts within one second of the served time and then moves on with game time: 10
        // simulated seconds later it is 10 to 11 seconds ahead.
        Assert.InRange((ServerTime.Now - serverTime).TotalSeconds, 0, 1);
        Seconds(10);
        Assert.InRange((ServerTime.Now - serverTime).TotalSeconds, 10, 11);
    }

    [Fact]
    public void AServerThatNeverAnswersIsTriedElevenTimesThenLocalTimeIsUsed()
    {
        // With no answer, each try logs one "DateTime parse of server time text failed" line. The
        // wrapped logger counts those lines and still passes every message on to the previous
        // handler.
        timeServerAnswers = false;
        serverTime = new DateTime(2020, 1, 2, 3, 4, 5);
        var attempts = 0;
        var log = Engine.logged;
        Engine.logged = (type, message) => { if (message.StartsWith("DateTime parse of server time text failed")) attempts++; log(type, message); };
        // The real clock stands still, so the tries end by their count and not by the 14 seconds.
        Engine.realtimeClock = () => 0;
        Make("ServerTime", null, typeof(ServerTime));
        WaitForServerTime();
        Assert.Equal(11, attempts);
        Assert.False(ServerTime.isServerTimeAvailable);
        // With no server time available, Now falls back to the local clock, within one second of
        // DateTime.Now.
        Assert.InRange((ServerTime.Now - DateTime.Now).TotalSeconds, -1, 1);
    }

    [Fact]
    public void ATamperedValueWipesThePrefsAndShowsTheCheaterOverlay()
    {
        StartMain();
        var overlay = UnityEngine.Object.FindObjectOfType<CheatDetection>().cheaterOverlay;
        // A marker key that shows whether the detection wipes all of PlayerPrefs.
        PlayerPrefs.SetInt("Kept", 1);
        Seconds(2);
        // Untouched values trigger nothing in two seconds: the overlay stays hidden and the key
        // stays.
        Assert.False(overlay.activeSelf);
        Assert.True(PlayerPrefs.HasKey("Kept"));

        // A memory editor changes the plain copy of an obscured value.
        var field = typeof(CapEnterprise).GetField("<quantity>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
        // The value is read, its honeypot field is changed, and it is written back. Writing it
        // back is what makes the change land if the field's type is a struct.
        var quantity = field.GetValue(HotDogs);
        quantity.GetType().GetField("honeypot", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(quantity, 100);
        field.SetValue(HotDogs, quantity);
        Frames(3);
        // Within three frames the overlay is shown, the marker key is gone and the screen lists
        // the cheater message.
        Assert.True(overlay.activeSelf);
        Assert.False(PlayerPrefs.HasKey("Kept"));
        Assert.Contains("CheaterOverlay: Cheating detected!", Do("show"));
    }

    [Fact]
    public void OnTheWebOnlyAnAllowedDomainPlays()
    {
        StartWeb(KongregateUrl);
        var time = Time.time;
        Seconds(1);
        // On the allowed host, game time moves on and no illegal-copy notice appears.
        Assert.True(Time.time > time);
        Assert.DoesNotContain("ILLEGAL", Do("show"));

        Engine.absoluteURL = "http://copycat.example/tycoon";
        // The game restarts on a different host. Time.time stays put, timeScale is 0 and the
        // screen shows the illegal-copy notice.
        Restart();
        time = Time.time;
        Seconds(1);
        Assert.Equal(time, Time.time);
        Assert.Equal(0, Time.timeScale);
        Assert.Contains("No valid domain found - ILLEGAL COPYING SUSPECTED!", Do("show"));
    }

    [Fact]
    public void TheMoreGamesButtonOpensTheStorePage()
    {
        StartMain();
        // Cleared so that Single sees only the URL this tap opens.
        Engine.openedUrls.Clear();
        Do("tap MoreGamesButton");
        Assert.StartsWith("http://www.amazon.com/", Assert.Single(Engine.openedUrls));
    }
}
