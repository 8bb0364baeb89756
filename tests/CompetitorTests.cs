/*
 * Drives the main scene through the inherited World helpers (StartMain, Do, Text, Frames, Seconds)
 * to follow the rival enterprises a run works through. It covers poaching staff and a takeover
 * that moves the target on. It also covers the last rival, which can be bought out only when the
 * scene allows it, and the investor reset that restarts the run.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

public class CompetitorTests : World
{
    /// <summary>
    /// Reads whichever competitor the competitor view currently targets, so it points at a new
    /// rival after each takeover.
    /// </summary>
    static Competitor Target { get { return CompetitorOutput.targetCompetitor; } }

    [Fact]
    public void PoachingTakesStaffAndATakeoverUnlocksTheNextEnterprise()
    {
        StartMain();
        CapGameManager.AddMoney(10);
        Do("hold PoachButton 3");
        Assert.Equal(9, Target.quantity);
        Assert.Equal(2, (int)CapGameManager.instance.enterprises[0].quantity);
        Assert.Equal("9", Text("Competitor/EmployeesIndicator"));

        // Exactly the target's cost is added before the takeover. The old target is kept in a
        // local first, because Target moves on to the next rival once it falls.
        CapGameManager.AddMoney(Target.cost);
        var first = Target;
        Do("tap TakeoverButton");
        Assert.True(first.isDestroyed);
        Assert.Equal(1, Competitor.targetCompetitorIndex);
        Assert.Equal(CapGameManager.instance.competitorSites[0].transform.position, CapGameManager.instance.destructionParticles.transform.position);
        // After 5.5 seconds the next enterprise has its first unit, the view shows the next
        // rival's title, its building site shows, and the beaten rival's site has no active child.
        Seconds(5.5f);
        Assert.Equal(1, (int)CapGameManager.instance.enterprises[1].quantity);
        Assert.Equal("Bean Counters", Text("Competitor/Title"));
        Assert.True(CapGameManager.instance.buildingSites[1].transform.GetChild(0).gameObject.activeSelf);
        Assert.DoesNotContain(CapGameManager.instance.competitorSites[0].transform.Cast<Transform>(), t => t.gameObject.activeSelf);
    }

    [Fact]
    public void TheLastCompetitorIsAMarketUnlessItMayBeDestroyedThenAllDefeatedShows()
    {
        StartMain();
        // Owning one of each of enterprises 1 to 9 leaves only the last rival; two frames let the
        // view catch up before it is checked.
        for (var i = 1; i < 10; i++) CapGameManager.instance.enterprises[i].SetQuantity(1);
        Frames(2);
        Assert.True(Target.isLastCompetitor);
        Assert.False(Player.Find("TakeoverButton"));
        Assert.EndsWith("%", Text("Competitor/CostIndicator"));
        // The last rival shows a percentage instead of a price and has no takeover button, and
        // Buyout refuses it while its destruction is not allowed.
        Assert.False(Target.Buyout());
        // A save that has beaten every rival but the last keeps the last one as the target.
        CapGameManager.instance.DeserializeCompetitor("AllCompetitorsDefeated|");
        Assert.Equal(9, Competitor.targetCompetitorIndex);

        // Once destruction is allowed and the money added, Buyout succeeds and IncrementTarget
        // moves past the last rival. The city competitor view turns off at once, and the
        // all-defeated overlay is up 8.5 seconds later.
        CapGameManager.instance.allowDestructionOfLastCompetitor = true;
        CapGameManager.AddMoney(Target.cost);
        Assert.True(Target.Buyout());
        Competitor.IncrementTarget();
        Frames(1);
        Assert.False(ViewManager.instance.cityCompetitorOutput.enabled);
        Seconds(8.5f);
        Assert.True(CapGameManager.instance.lastCompetitorDefeatedOverlay.activeInHierarchy);
        Do("tap InvestorsButton");
        Assert.StartsWith("Restart and gain", Text("InvestorsSinceReset"));
        Assert.Empty(errors);
    }

    [Fact]
    public void AnInvestorResetTradesTheRunForInvestors()
    {
        StartMain();
        // 1e8 is 100 million, which the restart offer turns into 10 investors. The offer stays
        // locked with no restart button until enterprises 1 to 9 are owned.
        CapGameManager.AddMoney(1e8);
        Do("tap InvestorsButton");
        Assert.StartsWith("You must eliminate", Text("InvestorsSinceReset"));
        Assert.False(Player.Find("RestartButton"));
        for (var i = 1; i < 10; i++) CapGameManager.instance.enterprises[i].SetQuantity(1);
        Frames(2);
        Assert.Equal("Restart and gain 10 investors!", Text("InvestorsSinceReset"));
        Do("tap RestartButton");
        Frames(1);
        // The restart reloads the scene, so the checks wait for the load to finish.
        WaitLoaded();
        Assert.True(CapGameManager.instance.justResetOverlay.activeInHierarchy);
        Assert.Equal(10, CapGameManager.activeInvestors);
        Assert.Equal(0, (double)CapGameManager.money);
        Assert.Equal(1, (int)CapGameManager.numberOfInvestorResets);
        Assert.Equal(new[] { 1, 0 }, CapGameManager.instance.enterprises.Take(2).Select(e => (int)e.quantity));
        // After the reset, money is 0, one reset is counted, and the first enterprise starts again
        // with one unit and the second with none. The bonus reads 1.3 with those 10 investors, and
        // the offer is locked again for the new run.
        Assert.Equal(1.3, CapGameManager.totalInvestorBonus, 6);
        Do("tap InvestorsButton");
        Assert.StartsWith("You must eliminate", Text("InvestorsSinceReset"));
    }
}
