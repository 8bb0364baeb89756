using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

public class BattleTests : World
{
    static BattleManager Battle { get { return BattleManager.instance; } }
    static Soldier[] Soldiers(bool player) { return UnityEngine.Object.FindObjectsOfType<Soldier>().Where(s => s.enabled && s.isPlayer == player).ToArray(); }

    void RunUntil(Func<bool> done, float seconds)
    {
        for (var t = 0f; t < seconds && !done(); t += Step) Frames(1);
        Assert.True(done(), "not within " + seconds + " s");
    }

    /// <summary>Taps the attack button over the target base's tower and deploys the soldiers of the first queue.</summary>
    void Attack(int soldiers = 3)
    {
        Do("tap AttackButton(Clone)");
        for (var i = 0; i < soldiers; i++) Do("key Q");
    }

    [Fact]
    public void TheBattleStateRidesInTheSaveAndComesBackOnTheNextStart()
    {
        StartMain();
        CapGameManager.AddMoney(1e6);
        Do("key Alpha1");
        Battle.playerQueues[0].DoTurboAdd();
        Seconds(11);
        Assert.Equal(4, (int)Battle.playerQueues[0].totalAmount);
        var site = BattleTowerSite.sites.First(s => s.uniqueID == 3);
        ((BattleTower)BattleTower.LoadInstance(3)).PlaceAtSite(site, false, false);
        Frames(1);
        site.transform.GetChild(0).GetComponent<BattleTower>().StartBuild(false);
        var upgrade = PurchaseableUpgrade.upgradeList.First(u => u.name == "Sharper Barbarian Weapons");
        upgrade.Buy(true);
        var bases = Battle.GetComponent<BaseLoader>().Serialize();
        CapGameManager.ScheduleSave();
        Seconds(11);

        Restart();
        Assert.Equal(4, (int)Battle.playerQueues[0].totalAmount);
        Assert.Equal(3, (int)Battle.enemyQueues[0].totalAmount);
        Assert.Equal(bases, Battle.GetComponent<BaseLoader>().Serialize());
        Assert.Equal("Barracks", BattleTowerSite.sites.First(s => s.uniqueID == 3).occupant.name);
        Assert.True(PurchaseableUpgrade.upgradeList.First(u => u.name == "Sharper Barbarian Weapons").isPurchased);
        Assert.Equal(1.2, BattleManager.playerModifiers.attackDamageModifierArray[0], 6);
        Assert.Empty(errors);
    }

    [Fact]
    public void EachInvestorResetBringsTheNextLandscape()
    {
        StartMain();
        Assert.True(GameObject.Find("Meadow(Clone)"));
        Assert.True(GameObject.Find("CloudSphere"));
        Assert.Equal(new Color(0x66 / 255f, 0x99 / 255f, 0xCC / 255f), Player.Find("UICamera/Band0").GetComponent<Renderer>().material.color);
        Assert.Equal(100, RenderSettings.fogStartDistance);
        CapGameManager.AddMoney(1e8);
        CapGameManager.DoInvestorReset();
        Frames(1);
        WaitLoaded();
        Assert.True(GameObject.Find("Desert(Clone)"));
        Assert.False(GameObject.Find("CloudSphere"));
    }

    [Fact]
    public void SoldierTypesUnlockWithEnterprisesTwoFourAndSix()
    {
        StartMain();
        Seconds(3);
        Assert.Equal(new[] { true, false, false, false }, Battle.playerQueues.Select(q => q.isUnlocked));
        CapGameManager.instance.enterprises[1].SetQuantity(1);
        Frames(2);
        Assert.True(Battle.playerQueues[1].isUnlocked);
        Assert.Equal("New Soldier Unlocked!", Text("AchievementIndicator/Title"));
        CapGameManager.instance.enterprises[5].SetQuantity(1);
        Frames(1);
        Assert.Equal(new[] { true, true, false, true }, Battle.playerQueues.Select(q => q.isUnlocked));
    }

    [Fact]
    public void TrainingCostsDoubleWithEachUnitAndTakesTenSeconds()
    {
        StartMain();
        CapGameManager.AddMoney(100);
        Do("tap BattleUnitsButton");
        Assert.Equal("Barbarian", Text("SoldierCard(Clone)/Name"));
        Assert.Equal("$80", Text("SoldierCard(Clone)/Cost"));
        Do("tap TrainButton");
        Assert.Equal(20, (double)CapGameManager.money);
        Assert.True(Battle.IsTrainingSoldier(0));
        Do("key Alpha1");
        Assert.Equal(20, (double)CapGameManager.money);
        Seconds(9);
        Assert.Equal(3, (int)Battle.playerQueues[0].totalAmount);
        Seconds(1.5f);
        Assert.Equal(4, (int)Battle.playerQueues[0].totalAmount);
        Assert.Equal(160, Battle.GetSoldierCost(0));
        Assert.False(Battle.CanAffordTrainSoldier(0));
    }

    [Fact]
    public void TheAttackButtonStartsABattleAgainstTheTargetBase()
    {
        StartMain();
        Assert.False(Battle.isBattleUnderway);
        Do("tap AttackButton(Clone)");
        Assert.True(Battle.isBattleUnderway);
        Assert.Equal("ArcherTower", Battle.playerTarget.name);
        Assert.Equal(CapGameManager.instance.competitorSites[0].transform.parent, ((BattleTower)Battle.playerTarget).baseObject.transform);
        Assert.Equal(4, Battle.playerQueues.Count(q => q.button));
        Assert.True(Battle.withdrawButton.gameObject.activeSelf);
    }

    [Fact]
    public void TheEnemyAttacksWhenItsTimerRunsOut()
    {
        StartMain();
        CapGameManager.instance.enterprises[1].SetQuantity(1);
        CapGameManager.instance.competitors[0].SetDestroyed();
        Frames(2);
        Battle.GetComponent<EnemyAttackTimer>().attackTimeAccumulator = Battle.GetComponent<EnemyAttackTimer>().attackTimerDuration - 0.1f;
        Seconds(0.5f);
        Assert.True(Battle.isBattleUnderway);
        Assert.True(Battle.isEnemyAttacking);
        Assert.True(Battle.underAttackSign.activeSelf);
        Assert.Equal("Under attack!", Battle.battleStateIndicator.text);
        RunUntil(() => Soldiers(false).Length > 0, 5);
    }

    [Fact]
    public void DeployingSendsSoldiersFromTheSpawnAreaToTheTarget()
    {
        StartMain();
        Attack(2);
        Assert.Equal(2, Soldiers(true).Length);
        Assert.Equal(2, (int)Battle.playerQueues[0].amountDeployed);
        Assert.Equal("1", Text("BattleQueueButton(Clone)/Amount"));
        var start = Soldiers(true)[0].transform.position;
        Seconds(2);
        Assert.True(Soldiers(true)[0].transform.position.z > start.z + 5);
        Do("tap BattleQueueButton(Clone)");
        Assert.Equal(3, Soldiers(true).Length);
        Do("key Q");
        Assert.Equal(3, Soldiers(true).Length);
    }

    [Fact]
    public void ADockFocusesItsSoldierAndWithdrawsHim()
    {
        StartMain();
        Attack(1);
        Seconds(3);
        var soldier = Soldiers(true)[0];
        Do("tap SoldierDock(Clone)");
        Assert.Same(soldier.gameObject, ViewManager.instance.selectedLookAtTarget);
        Do("tap WithdrawSoldier");
        Assert.True(soldier.isWithdrawing);
        RunUntil(() => !soldier.gameObject.activeSelf, 10);
        Assert.Equal(0, (int)Battle.playerQueues[0].amountDeployed);
        Assert.Equal(3, (int)Battle.playerQueues[0].totalAmount);
    }

    [Fact]
    public void SoldiersFightOnContactAndTheFirstTargetFallsToThem()
    {
        StartMain();
        Attack(3);
        RunUntil(() => Soldiers(true).Any(s => s.state == Soldier.State.AttackingHandToHand), 20);
        RunUntil(() => Battle.soldiersDestroyedByPlayer > 0 || Battle.soldiersDestroyedByEnemy > 0, 20);
        RunUntil(() => Battle.towersDestroyedByPlayer == 1, 120);
        Assert.False(Battle.playerTarget);
        Assert.True(Battle.victorySign.activeSelf);
    }

    [Fact]
    public void ProjectilesHitAndDamageWhatTheyAreAimedAt()
    {
        StartMain();
        Battle.playerQueues[1].Unlock();
        Battle.playerQueues[1].totalAmount = 2;
        Attack(0);
        Do("key W");
        Do("key W");
        RunUntil(() => Soldiers(false).Any(s => s.healthPoints < s.maxHealthPoints), 60);
        Assert.All(Soldiers(true), archer => Assert.Equal(Soldier.Type.Archer, archer.type));
    }

    [Fact]
    public void ASettlementThatFallsEliminatesItsCompetitorAndItsBaseChangesSide()
    {
        StartMain();
        var settlement = SettlementOutput.targetOpponentSettlement;
        var baseObject = settlement.battleTower.baseObject;
        Assert.Equal("Untagged", baseObject.tag);
        Attack(1);
        settlement.battleTower.ApplyDamage(1e6);
        Assert.True(settlement.battleTower.isDead);
        Assert.True(CapGameManager.instance.competitors[0].isDestroyed);
        Assert.Equal(1, Competitor.targetCompetitorIndex);
        Seconds(5.5f);
        Assert.Equal(1, (int)CapGameManager.instance.enterprises[1].quantity);
        Assert.Equal("Untagged", baseObject.tag);

        for (var i = 1; i < 5; i++)
        {
            SettlementOutput.targetOpponentSettlement.battleTower.ApplyDamage(1e6);
            Frames(1);
        }
        Assert.Equal("Player", baseObject.tag);
        Assert.Equal("Enemy base conquered!", Text("AchievementIndicator/Title"));
        Assert.All(baseObject.GetComponentsInChildren<BattleTowerSite>(), site => Assert.Equal("Player", site.tag));
    }
}

static class Children
{
    public static T[] GetComponentsInChildren<T>(this GameObject go) where T : Component { return AltaNix.Utilities.FindChildrenOfType<T>(go); }
}
