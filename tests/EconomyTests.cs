/*
 * Drives the game through the shared World test base and checks how its economy behaves. Each test
 * boots the main scene with StartMain and then works the game in one of two ways: by input
 * commands passed to Do, or by calling game objects directly. It then advances time with Seconds
 * or Frames and reads back money, enterprise state and on-screen text. Because the game objects
 * are static or singletons, every test starts from StartMain and never depends on state from
 * another test.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

public class EconomyTests : World
{
    /// <summary>
    /// Enterprise index 0 is the Hot Dog Stand, as the boot test confirms, so HotDogs is just a
    /// short name for the first entry in the list.
    /// </summary>
    static CapEnterprise HotDogs { get { return CapGameManager.instance.enterprises[0]; } }

    [Fact]
    public void BootBuildsTheGameLoadsDefaultsAndShowsTheIntro()
    {
        StartMain();
        var game = CapGameManager.instance;
        Assert.Equal(10, game.enterprises.Count);
        Assert.Equal(10, game.competitors.Count);
        Assert.Equal("Hot Dog Stand", HotDogs.name);
        Assert.Equal(1, (int)HotDogs.quantity);
        Assert.False(game.loadingOverlay.activeSelf);
        Assert.True(game.introStoryContainer.activeInHierarchy);
        Assert.True(game.buildingSites[0].transform.GetChild(0).gameObject.activeSelf);
        // errors is collected by the World base, so an empty list means that booting logged
        // nothing.
        Assert.Empty(errors);
    }

    [Fact]
    public void EnterprisesThatFillByThemselvesPayIntoTheMoneyDisplay()
    {
        StartMain();
        HotDogs.autofill = true;
        Seconds(3);
        // With autofill on, each one-second fill pays about $1. The range of 2 to 4 allows for
        // frame timing around the three seconds.
        Assert.InRange((double)CapGameManager.money, 2, 4);
        Assert.Equal("$" + (double)CapGameManager.money, Text("TopHeader/MoneyIndicator"));
    }

    [Fact]
    public void BuyingAUnitCostsItsPriceAndRaisesTheNext()
    {
        // Where a comma is the decimal mark, the data's dots read the same.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        StartMain();
        CapGameManager.AddMoney(5);
        Do("tap Enterprise 1/BuyButton");
        Assert.Equal(2, (int)HotDogs.quantity);
        // The first unit costs 4 × 1.07 = 4.28, which leaves 5 − 4.28 = 0.72.
        Assert.Equal(5 - 4.28, CapGameManager.money, 6);
        // After the purchase the cost rises by another factor of 1.07, to 4 × 1.07² ≈ 4.5796.
        Assert.Equal(4 * 1.07 * 1.07, HotDogs.cost, 2);
        Frames(4);
        // The cost display rounds that value to two places, which gives "$4.58". The extra frames
        // let the display catch up with the new cost.
        Assert.Equal("$4.58", Text("Enterprise 1/CostIndicator"));
        // Without the money nothing is bought.
        Do("tap Enterprise 1/BuyButton");
        // Only $0.72 is left, which is below the $4.58 price, so the tap buys nothing.
        Assert.Equal(2, (int)HotDogs.quantity);
    }

    [Fact]
    public void TheAmountButtonCyclesOneTenFiftyHundredAndBuysToTheNextStep()
    {
        StartMain();
        // Starting from 1, four taps step through 10, 50, 100 and back to 1. The material name
        // must follow each step.
        var amounts = new[] { 10, 50, 100, 1 };
        foreach (var amount in amounts)
        {
            Do("tap AmountButton");
            Assert.Equal(amount, CapGameManager.buyAmountPerClick);
            Assert.Equal("x" + amount + " Button", CapGameManager.instance.amountButton.GetComponent<Renderer>().material.name);
        }
        // A fifth tap lands on 10 again. With $1000 in hand, one buy then takes the stand from 1
        // unit up to 10, not to 11.
        Do("tap AmountButton");
        CapGameManager.AddMoney(1000);
        Do("tap Enterprise 1/BuyButton");
        Assert.Equal(10, (int)HotDogs.quantity);
    }

    [Fact]
    public void HoldingTheIconFillsByHandAndTurboFillsTwiceAsFast()
    {
        StartMain();
        // A fill takes a second; held, it goes twice as fast.
        Do("hold Enterprise 1/IconButton 0.6");
        // Holding halves the one-second fill to 0.5 s, so holding for 0.6 s completes one fill and
        // pays $1.
        Assert.Equal(1, (double)CapGameManager.money);
        // The fill started while held runs on once let go, and no further.
        Seconds(1);
        Assert.Equal(2, (double)CapGameManager.money);
        Seconds(2);
        Assert.Equal(2, (double)CapGameManager.money);
    }

    /// <summary>
    /// Enterprise 2 is given one unit directly, so its buy button is not needed. Enterprise 3,
    /// which owns nothing, has no buy button to find.
    /// </summary>
    [Fact]
    public void ThePanelShowsQuantityPriceCountdownAndTintsWhatIsAffordable()
    {
        StartMain();
        CapGameManager.instance.enterprises[1].SetQuantity(1);
        CapGameManager.instance.enterprises[1].DoFill();
        Seconds(1.5f);
        Assert.Equal("1", Text("Enterprise 2/QuantityIndicator"));
        Assert.Equal("$50/fill", Text("Enterprise 2/MoneyPerFillIndicator"));
        Assert.Equal("00:02", Text("Enterprise 2/CountdownIndicator"));
        var buy = Player.Find("Enterprise 1/BuyButton").GetComponent<Renderer>().material;
        // The starting money is below $4.28, so the stand's buy button is drawn at alpha 0.25.
        // After $5 is added it can be afforded, and the alpha becomes 1.
        Assert.Equal(0.25f, buy.GetColor("_TintColor").a);
        CapGameManager.AddMoney(5);
        Seconds(0.2f);
        Assert.Equal(1f, buy.GetColor("_TintColor").a);
        Assert.False(Player.Find("Enterprise 3/BuyButton"));
    }

    [Fact]
    public void CashDisplayModeCyclesAndIsRemembered()
    {
        StartMain();
        HotDogs.autofill = true;
        Do("tap SettingsButton");
        Do("tap DisplayToggleButton");
        Assert.Equal(EnterpriseOutput.CashDisplayMode.CashPerSecond, EnterpriseOutput.cashDisplayMode);
        Assert.Equal("DisplayCashPerSec", Player.Find("DisplayToggleButton").GetComponent<Renderer>().material.name);
        Seconds(0.2f);
        // The hot dog stand's one-second fill at $1 per fill shows as "$1/sec".
        Assert.Equal("$1/sec", Text("Enterprise 1/MoneyPerFillIndicator"));
        Do("tap DisplayToggleButton");
        Do("tap DisplayToggleButton");
        // Tap one gave CashPerSecond and tap three gives Both. The fourth tap then returns to
        // CashPerSecond, which shows the cycle is three modes long, and the restart must keep that
        // mode.
        Assert.Equal(EnterpriseOutput.CashDisplayMode.Both, EnterpriseOutput.cashDisplayMode);
        Do("tap DisplayToggleButton");
        Restart();
        Assert.Equal(EnterpriseOutput.CashDisplayMode.CashPerSecond, EnterpriseOutput.cashDisplayMode);
    }

    [Fact]
    public void MilestonesSpeedUpAndMultiplyProfitsWithAToast()
    {
        StartMain();
        Seconds(3);
        CapGameManager.AddMoney(1e6);
        // 99 buys on top of the starting unit reach 100. The game then reports three earned
        // milestones, a speed multiplier of 0.25 and a profit multiplier of 3.
        for (var i = 0; i < 99; i++) HotDogs.Buy();
        Assert.Equal(100, (int)HotDogs.quantity);
        Assert.Equal(0.25, HotDogs.achievementSpeedMultiplier);
        Assert.Equal(3, HotDogs.achievementProfitMultiplier);
        Assert.Equal(3, HotDogs.achievements.Count(a => a.isEarned));
        Seconds(0.5f);
        Assert.Equal("Hot Dog Stand", Text("AchievementIndicator/Title"));
    }

    [Fact]
    public void TheLowestQuantityAcrossEnterprisesDoublesAllProfits()
    {
        StartMain();
        Seconds(3);
        foreach (var enterprise in CapGameManager.instance.enterprises) enterprise.SetQuantity(60);
        Frames(1);
        // When every enterprise has 60 units the global multiplier is 4. Lowering just one
        // enterprise to 30 drops it to 2, so the multiplier follows the smallest quantity.
        Assert.Equal(4, (double)CapGameManager.allBusinessGlobalMultiplier);
        CapGameManager.instance.enterprises[9].SetQuantity(30);
        Frames(1);
        Assert.Equal(2, (double)CapGameManager.allBusinessGlobalMultiplier);
    }

    [Fact]
    public void BuildingsGrowWithQuantityLevelsAtTheirSite()
    {
        StartMain();
        var site = CapGameManager.instance.buildingSites[0].transform;
        HotDogs.SetQuantity(30);
        Frames(1);
        // At 30 units the site's first building child is hidden and the second is shown, and the
        // building particles play. At 400 units the sixth child is active, and its top sits 6
        // units above the site.
        Assert.False(site.GetChild(0).gameObject.activeSelf);
        Assert.True(site.GetChild(1).gameObject.activeSelf);
        Assert.True(CapGameManager.instance.buildingParticles.isPlaying);
        HotDogs.SetQuantity(400);
        Frames(1);
        Assert.True(site.GetChild(5).gameObject.activeSelf);
        Assert.Equal(CapGameManager.instance.buildingSites[0].transform.position.y + 6, CapGameManager.GetBuildingTopWorldPosition(0, false).y, 3);
        // The next site stays empty until its competitor is gone.
        CapGameManager.instance.enterprises[1].SetQuantity(30);
        Frames(1);
        Assert.DoesNotContain(CapGameManager.instance.buildingSites[1].transform.Cast<Transform>(), t => t.gameObject.activeSelf);
    }
}
