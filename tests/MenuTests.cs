/*
 * Opens the game's menus through taps and keys and checks what they show and buy. The overlay,
 * scrolling list, confirmation dialog, settings, store and investor upgrades are all covered.
 * GiveInvestors is the one helper. It turns money into investors by the same reset a player uses,
 * and later steps depend on the reload it waits for. As in the other tests, each test starts with
 * StartMain and reads state through the static CapGameManager and the Player lookup.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

public class MenuTests : World
{
    static GameObject Overlay { get { return CapGameManager.instance.genericOverlay; } }
    static ScrollingList List { get { return Overlay.GetComponent<GenericOverlay>().scrollingList; } }

    /// <summary>Earns investors the way a player does: money, then the reset that turns it into investors.</summary>
    void GiveInvestors(double earnings)
    {
        CapGameManager.AddMoney(earnings);
        // The reset reloads the game, so a frame has to pass and WaitLoaded has to finish before
        // the menus or money are touched again.
        CapGameManager.DoInvestorReset();
        Frames(1);
        WaitLoaded();
    }

    [Fact]
    public void MenusOpenTheirTabsInTheOverlayScrollAndClose()
    {
        StartMain();
        Do("tap UpgradesButton");
        Assert.True(Overlay.activeSelf);
        Assert.Equal(20, List.scrollingItems.Count);
        Assert.Equal("Hot Dog Stand Manager", List.scrollingItems[0].name);
        var top = List.scrollingItems[0].transform.position.y;
        Do("key DownArrow");
        Frames(1);
        // One DownArrow press moves the list by exactly one spacing. The first item is used as the
        // reference point.
        Assert.Equal(top + List.spacing, List.scrollingItems[0].transform.position.y, 3);
        Do("tap CashUpgradesButton");
        Assert.Equal("Hot Dog Stand Boost", List.scrollingItems[0].name);
        Do("tap InvestorUpgradesButton");
        Assert.Equal(new[] { "Stock Split", "Board Seats" }, List.scrollingItems.Select(i => i.name));
        Do("tap StoreButton");
        Assert.True(Player.Find("StoreContainer/ForwardDay"));
        Do("tap CloseButton");
        Assert.False(Overlay.activeSelf);
        foreach (var button in new[] { "StatsButton", "InvestorsButton", "SettingsButton", "AchievementsButton" })
        {
            Do("tap " + button);
            Assert.True(Overlay.activeSelf, button);
            Do("tap CloseButton");
        }
        Assert.Empty(errors);
    }

    [Fact]
    public void AnAffordableCashUpgradeIsBoughtWithItsButton()
    {
        StartMain();
        CapGameManager.AddMoney(500);
        Do("tap UpgradesButton");
        Do("tap CashUpgradesButton");
        Do("tap Hot Dog Stand Boost/BuyButton");
        // Going from 500 to 100 shows the boost cost 400. After a frame the bought upgrade is gone
        // from the list.
        Assert.Equal(100, (double)CapGameManager.money);
        Assert.Equal(3, CapGameManager.instance.enterprises[0].upgradeMultiplier);
        Frames(1);
        Assert.DoesNotContain(List.scrollingItems, i => i.name == "Hot Dog Stand Boost");
    }

    [Fact]
    public void ACostlyInvestorUpgradeAsksFirstAndIsNotLostWhenNoLongerAffordable()
    {
        StartMain();
        GiveInvestors(1e10);
        // Resetting with 1e10 in earnings yields 100 investors. Board Seats costs 50 of them and
        // sets the bonus per investor to 0.05.
        Assert.Equal(100, CapGameManager.activeInvestors);
        Do("tap UpgradesButton");
        Do("tap InvestorUpgradesButton");
        Do("tap Board Seats/BuyButton");
        Assert.Equal("Are you sure?", Text("ConfirmationOverlay/Title"));
        Assert.False(Player.Find("Board Seats").GetComponent<CapGameUpgrade>().isPurchased);
        Do("tap ConfirmButton");
        Assert.Equal(50, CapGameManager.activeInvestors);
        Assert.Equal(0.05, (double)CapGameManager.bonusPerInvestor, 6);

        // The investors go elsewhere before the player confirms: nothing is bought, and the upgrade stays on offer.
        var split = Player.Find("Stock Split").GetComponent<CapGameUpgrade>();
        Do("tap Stock Split/BuyButton");
        // Spending 45 leaves 5 investors. The confirm therefore fails the cost check: Stock Split
        // stays unbought and the upgrade multiplier stays at 1.
        CapGameManager.SpendInvestors(45);
        Do("tap ConfirmButton");
        Assert.False(split.isPurchased);
        Assert.Equal(1, (double)CapGameManager.upgradeGlobalMultiplier);
    }

    [Fact]
    public void AHiredManagerRunsTheBusinessAndAnAccountantMakesItCheaper()
    {
        StartMain();
        CapGameManager.AddMoney(1000);
        Do("tap UpgradesButton");
        Do("tap Hot Dog Stand Manager/BuyButton");
        Assert.True(CapGameManager.instance.enterprises[0].autofill);
        // The manager costs the whole $1000, and from then on autofill earns the money.
        Assert.Equal(0, (double)CapGameManager.money);
        Seconds(3);
        Assert.InRange((double)CapGameManager.money, 2, 4);

        GiveInvestors(1e8);
        Do("tap UpgradesButton");
        // Two PageDown presses scroll the Accountant into view so that its button can be tapped.
        Do("key PageDown");
        Do("key PageDown");
        Do("tap Hot Dog Stand Accountant/BuyButton");
        Do("tap ConfirmButton");
        // The reset puts the stand back at its first price of 4.28, and the accountant takes 10%
        // off, giving about 3.85. It costs 5 investors.
        Assert.Equal(4.28 * 0.9, CapGameManager.instance.enterprises[0].cost, 2);
        Assert.Equal(5, CapGameManager.investorsSpent);
    }

    [Fact]
    public void SettingsExportImportAndClearEachBehindAConfirmation()
    {
        StartMain();
        Do("tap SettingsButton");
        Assert.Equal("Version: 1.0", Text("SettingsContainer/Version"));
        CapGameManager.AddMoney(123);
        Do("tap ExportButton");
        Assert.Equal("Exported Data!", Text("ConfirmationOverlay/Title"));
        // The "clip" command answers with a "clipboard: " prefix, which is cut off here to get the
        // exported text.
        var export = Do("clip").Trim().Substring("clipboard: ".Length);
        Assert.StartsWith("BEGIN EXPORT -", export);
        Assert.EndsWith("- END EXPORT", export);
        Do("tap ConfirmButton");

        Do("tap ClearButton");
        Do("tap ConfirmButton");
        Frames(5);
        Assert.Equal(0, (double)CapGameManager.money);

        Do("clip " + export);
        Do("tap SettingsButton");
        Do("tap ImportButton");
        Assert.Equal("Ready To Import!", Text("ConfirmationOverlay/Title"));
        Do("tap ConfirmButton");
        // The import reloads the game, so the loop waits up to 20 frames for isLoaded before
        // checking that the $123 came back.
        for (var i = 0; i < 20 && !CapGameManager.isLoaded; i++) Frames(1);
        Frames(2);
        Assert.Equal(123, (double)CapGameManager.money, 0);

        Do("tap SettingsButton");
        Do("tap MusicToggleButton");
        Assert.True(Player.Find("Music").GetComponent<AudioSource>().mute);
        // The music choice is kept in PlayerPrefs under "MusicOff" as well as in the AudioSource
        // mute flag.
        Assert.Equal(1, PlayerPrefs.GetInt("MusicOff"));
    }

    [Fact]
    public void AForwardDayFromTheStoreSkipsADayOfEarnings()
    {
        StartMain();
        Assert.False(Player.Find("ForwardDayButton"));
        CapGameManager.instance.enterprises[0].autofill = true;
        // The purchase is raised directly rather than through the store's own button. The
        // forward-day button only appears once the item is owned.
        Unibiller.RaisePurchaseComplete(new PurchasableItem { Id = "store.forwardday" }, "receipt");
        Frames(1);
        Assert.Equal("X1", Text("ForwardDayButton/ForwardDayAmount"));
        var before = (double)CapGameManager.money;
        Do("tap ForwardDayButton");
        // One day is 86400 seconds, and the stand pays $1 per second on autofill. The extra 5
        // allows for the frames that pass during the tap.
        Assert.InRange((double)CapGameManager.money - before, 86400, 86405);
        Assert.Equal(1, Store.forwardDaysUsed);
        Assert.False(Player.Find("ForwardDayButton"));
    }

    [Fact]
    public void TheConfirmationDialogShowsItsTextsAndRunsTheChosenCallback()
    {
        StartMain();
        var dialog = ViewManager.instance.fullscreenConfirmationOverlay;
        string chosen = null;
        dialog.ShowConfirmation("", "Body", false, () => chosen = "yes", () => chosen = "no");
        Frames(1);
        // An empty title falls back to "Are you sure?". Cancel runs the second callback and hides
        // the dialog.
        Assert.Equal("Are you sure?", Text("ConfirmationOverlay/Title"));
        Assert.Equal("Body", Text("ConfirmationOverlay/Body"));
        Do("tap CancelButton");
        Assert.Equal("no", chosen);
        Assert.False(dialog.gameObject.activeSelf);
        dialog.ShowConfirmation("Title", "", true, () => chosen = "yes");
        Frames(1);
        // Passing true with a single callback shows no Cancel button, so only Confirm can be
        // chosen.
        Assert.False(Player.Find("CancelButton"));
        Do("tap ConfirmButton");
        Assert.Equal("yes", chosen);
    }
}
