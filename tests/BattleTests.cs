/*
 * Exercises the battle side of the game end to end. Every test starts the main scene with
 * StartMain, drives it through the World helpers (Do with "tap name" or "key name", and Frames or
 * Seconds to advance simulated time), then asserts on BattleManager, CapGameManager, scene objects
 * and on-screen text. BattleWorld gathers what the three test classes share: lookups for the
 * current battle, live soldiers and tower sites, a bounded wait and an attack sequence. The first
 * test also covers the save round trip by scheduling a save, restarting and comparing the restored
 * state.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

/// <summary>What the battle tests share: the battle, its soldiers and sites, waiting, and an attack.</summary>
public abstract class BattleWorld : World
{
    /// <summary>
    /// Read anew on each use rather than cached, so after Restart or an investor reset it gives
    /// whatever BattleManager.instance is at that moment.
    /// </summary>
    protected static BattleManager Battle { get { return BattleManager.instance; } }
    /// <summary>
    /// Soldiers with a disabled component are left out, so the array counts only those in play for
    /// the given side; it is empty, not null, when there are none.
    /// </summary>
    protected static Soldier[] Soldiers(bool player) { return UnityEngine.Object.FindObjectsOfType<Soldier>().Where(s => s.enabled && s.isPlayer == player).ToArray(); }
    /// <summary>
    /// First throws if no site carries the id, so a wrong id fails the test at the lookup.
    /// </summary>
    protected static BattleTowerSite Site(int id) { return BattleTowerSite.sites.First(s => s.uniqueID == id); }

    /// <summary>
    /// Checks done before each frame and stops at the first true, so nothing runs if it already
    /// holds. Time is counted in Step increments; with a Step of 0.02 s, a limit of 5 s allows
    /// about 250 frames. The final assert evaluates done once more, so a condition met on the last
    /// frame still passes.
    /// </summary>
    protected void RunUntil(Func<bool> done, float seconds)
    {
        for (var t = 0f; t < seconds && !done(); t += Step) Frames(1);
        Assert.True(done(), "not within " + seconds + " s");
    }

    /// <summary>Taps the attack button over the target base's tower and deploys the soldiers of the first queue.</summary>
    protected void Attack(int soldiers = 3)
    {
        Do("tap AttackButton(Clone)");
        // Each Q press deploys one soldier; Attack(0) only opens the battle, and presses past what
        // the queue holds deploy nothing, as the deploy test shows.
        for (var i = 0; i < soldiers; i++) Do("key Q");
    }
}

public class BattleTests : BattleWorld
{
    [Fact]
    public void TheBattleStateRidesInTheSaveAndComesBackOnTheNextStart()
    {
        StartMain();
        // A large balance so that training, the upgrade and the tower below are all affordable.
        CapGameManager.AddMoney(1e6);
        Do("key Alpha1");
        Battle.playerQueues[0].DoTurboAdd();
        Seconds(11);
        // One above the 3 barbarians a new game starts with (see the training test), so one unit
        // was trained in the 11 s.
        Assert.Equal(4, (int)Battle.playerQueues[0].totalAmount);
        var site = Site(3);
        ((BattleTower)BattleTower.LoadInstance(3)).PlaceAtSite(site, false, false);
        // The placed tower becomes the site's first child only after a frame, which GetChild(0)
        // below relies on.
        Frames(1);
        site.transform.GetChild(0).GetComponent<BattleTower>().StartBuild(false);
        var upgrade = PurchaseableUpgrade.upgradeList.First(u => u.name == "Sharper Barbarian Weapons");
        upgrade.Buy(true);
        // Owning the second enterprise unlocks the second soldier queue, so the save also holds an
        // unlocked queue.
        CapGameManager.instance.enterprises[1].SetQuantity(1);
        // Taken before the save so the restored bases can be compared string for string.
        var bases = Battle.GetComponent<BaseLoader>().Serialize();
        CapGameManager.ScheduleSave();
        // The save is only scheduled, so time has to pass before Restart for it to be written.
        Seconds(11);

        Restart();
        Assert.Equal(4, (int)Battle.playerQueues[0].totalAmount);
        Assert.Equal(3, (int)Battle.enemyQueues[0].totalAmount);
        Assert.Equal(bases, Battle.GetComponent<BaseLoader>().Serialize());
        Assert.Equal("Barracks", Site(3).occupant.name);
        Assert.True(PurchaseableUpgrade.upgradeList.First(u => u.name == "Sharper Barbarian Weapons").isPurchased);
        // Barbarians are index 0; the bought upgrade puts their damage factor at 1.2, compared to
        // 6 decimals.
        Assert.Equal(1.2, BattleManager.playerModifiers.attackDamageModifierArray[0], 6);
        // Every tower found, including the restored barracks, must have gained its repair
        // indicator child on load.
        Assert.All(UnityEngine.Object.FindObjectsOfType<BattleTower>(), t => Assert.Contains(t.transform.Cast<Transform>(), c => c.name == "RepairIndicator(Clone)"));
        Assert.Empty(errors);

        // A tower that can't be had leaves its site empty and the rest loads; a tower named with a suffix keeps its place and health.
        var tower = Site(11).occupant;
        var index = 0;
        // The list runs from the "SITES" header to "ENDLIST", one "id|description" entry per site,
        // and index starts on the header. The entry for site 4 names no existing tower. The entry
        // for site 11 keeps its suffixed name and carries the 7 that the health must become.
        BattleTowerSite.DeserializeAllSites(new[] { "SITES", "4|NoSuchTower-10-False-0-False", "11|ArcherTower-North-7-False-0-False", "ENDLIST" }, ref index);
        Assert.Same(tower, Site(11).occupant);
        Assert.Equal(7, tower.healthPoints);

        // A reserve saved without the units out in the field is never below zero.
        var queue = Battle.playerQueues[0];
        queue.amountDeployed = 2;
        queue.ClearAllUnits();
        index = 1;
        Assert.Equal(0, (int)BattleQueue.DeserializeQueues(BattleQueue.SerializeQueues(new[] { queue }, "PLAYERS", true).Split('\n'), ref index)[0].totalAmount);
    }

    [Fact]
    public void EachInvestorResetBringsTheNextLandscape()
    {
        StartMain();
        // Assert.True on a GameObject uses Unity's conversion of objects to bool: true for a
        // found, live object and false for null.
        Assert.True(GameObject.Find("Meadow(Clone)"));
        Assert.True(GameObject.Find("CloudSphere"));
        Assert.Equal(new Color(0x66 / 255f, 0x99 / 255f, 0xCC / 255f), Player.Find("UICamera/Band0").GetComponent<Renderer>().material.color);
        Assert.Equal(100, RenderSettings.fogStartDistance);
        CapGameManager.AddMoney(1e8);
        // The large sum is there for the reset; the new landscape appears only after a frame and
        // the load that follows.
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
        // At the start only the first of the four queues is open.
        Assert.Equal(new[] { true, false, false, false }, Battle.playerQueues.Select(q => q.isUnlocked));
        CapGameManager.instance.enterprises[1].SetQuantity(1);
        Frames(2);
        Assert.True(Battle.playerQueues[1].isUnlocked);
        Assert.Equal("New Soldier Unlocked!", Text("AchievementIndicator/Title"));
        CapGameManager.instance.enterprises[5].SetQuantity(1);
        Frames(1);
        // The second enterprise (index 1) opened queue 1, and the sixth (index 5) opens queue 3.
        // Queue 2 stays shut because the fourth enterprise is not owned.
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
        // The first barbarian costs $80, so 100 leaves 20.
        Assert.Equal(20, (double)CapGameManager.money);
        Assert.True(Battle.IsTrainingSoldier(0));
        Do("key Alpha1");
        // A second order while one is training charges nothing: the money is still 20.
        Assert.Equal(20, (double)CapGameManager.money);
        Seconds(9);
        Assert.Equal(3, (int)Battle.playerQueues[0].totalAmount);
        Seconds(1.5f);
        // Still 3 after 9 s and 4 by 10.5 s, which brackets the ten-second training time.
        Assert.Equal(4, (int)Battle.playerQueues[0].totalAmount);
        // The next unit costs double the $80, and the 20 left cannot pay it.
        Assert.Equal(160, Battle.GetSoldierCost(0));
        Assert.False(Battle.CanAffordTrainSoldier(0));
    }

    [Fact]
    public void TheAttackButtonStartsABattleAgainstTheTargetBase()
    {
        StartMain();
        // Slots past the most there can be are not added.
        for (var i = 0; i < 11; i++) Battle.AddGroundUnitButton();
        // Whatever the starting count, eleven more slots must stop at 20.
        Assert.Equal(20, Battle.groundUnitsPerTeam);
        Assert.False(Battle.isBattleUnderway);
        Do("tap AttackButton(Clone)");
        Assert.True(Battle.isBattleUnderway);
        Assert.Equal("ArcherTower", Battle.playerTarget.name);
        // The target tower belongs to the base holding the first competitor's site.
        Assert.Equal(CapGameManager.instance.competitorSites[0].transform.parent, ((BattleTower)Battle.playerTarget).baseObject.transform);
        Assert.Equal(4, Battle.playerQueues.Count(q => q.button));
        Assert.True(Battle.withdrawButton.gameObject.activeSelf);
    }

    [Fact]
    public void TheEnemyAttacksWhenItsTimerRunsOut()
    {
        StartMain();
        CapGameManager.instance.enterprises[1].SetQuantity(1);
        // Owning the second enterprise and removing the first competitor are what let enemy
        // attacks start; the defence test uses the same setup.
        CapGameManager.instance.competitors[0].SetDestroyed();
        Frames(2);
        // The timer is set 0.1 s short of firing, so the 0.5 s run must set off the attack.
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
        // The queue button shows what is left: 3 in the queue minus 2 deployed leaves 1.
        Assert.Equal("1", Text("BattleQueueButton(Clone)/Amount"));
        var start = Soldiers(true)[0].transform.position;
        Seconds(2);
        // Deployed soldiers move toward the target along +z, more than 5 units in 2 s.
        Assert.True(Soldiers(true)[0].transform.position.z > start.z + 5);
        Do("tap BattleQueueButton(Clone)");
        Assert.Equal(3, Soldiers(true).Length);
        Do("key Q");
        // Tapping the queue button deploys the third and last soldier, so the extra Q press finds
        // the queue empty.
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
        // The dock sets the camera's look-at target to its soldier's object.
        Assert.Same(soldier.gameObject, ViewManager.instance.selectedLookAtTarget);
        Do("tap WithdrawSoldier");
        Assert.True(soldier.isWithdrawing);
        RunUntil(() => !soldier.gameObject.activeSelf, 10);
        Assert.Equal(0, (int)Battle.playerQueues[0].amountDeployed);
        // A withdrawn soldier goes back into the reserve: deployed returns to 0 and the total
        // stays at 3.
        Assert.Equal(3, (int)Battle.playerQueues[0].totalAmount);
    }

    [Fact]
    public void SoldiersFightOnContactAndTheFirstTargetFallsToThem()
    {
        StartMain();
        Attack(3);
        // Three stages in order, each with its own limit: hand-to-hand contact, a first kill on
        // either side, then the first tower taken.
        RunUntil(() => Soldiers(true).Any(s => s.state == Soldier.State.AttackingHandToHand), 20);
        RunUntil(() => Battle.soldiersDestroyedByPlayer > 0 || Battle.soldiersDestroyedByEnemy > 0, 20);
        RunUntil(() => Battle.towersDestroyedByPlayer == 1, 120);
        // A destroyed Unity object compares as false, so this checks that the target is gone.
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
        // Attack(0) only opens the battle, and the two W presses deploy the two archers given to
        // queue 1.
        Do("key W");
        RunUntil(() => Soldiers(false).Any(s => s.healthPoints < s.maxHealthPoints), 60);
        // Only archers were deployed, which the last assertion confirms.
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
        // Damage far beyond any health destroys the settlement's tower at once.
        settlement.battleTower.ApplyDamage(1e6);
        Assert.True(settlement.battleTower.isDead);
        Assert.True(CapGameManager.instance.competitors[0].isDestroyed);
        // The destroyed first competitor hands the target to the next one, index 1.
        Assert.Equal(1, Competitor.targetCompetitorIndex);
        Seconds(5.5f);
        Assert.Equal(1, (int)CapGameManager.instance.enterprises[1].quantity);
        // After 5.5 s the player owns the second enterprise, but one fallen settlement does not
        // yet make the base change side.
        Assert.Equal("Untagged", baseObject.tag);

        // The next four targets fall one per frame, each frame moving the target on; with the
        // first that makes five, and only then does the base and each of its sites take the Player
        // tag.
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
    /// <summary>
    /// Lets tests call GetComponentsInChildren&lt;T&gt;() on a GameObject, as the settlement test
    /// does, by handing it to AltaNix.Utilities.FindChildrenOfType.
    /// </summary>
    public static T[] GetComponentsInChildren<T>(this GameObject go) where T : Component { return AltaNix.Utilities.FindChildrenOfType<T>(go); }
}

public class BattleBuildTests : BattleWorld
{

    void OpenBuildings()
    {
        Do("tap BattleUnitsButton");
        // The Buildings tab is tapped only after the units panel is open, as in the units-panel
        // test.
        Do("tap BuildingsButton");
    }

    [Fact]
    public void ATowerIsPickedPlacedAtASiteAndBuiltWhenConfirmed()
    {
        StartMain();
        CapGameManager.AddMoney(600);
        OpenBuildings();
        Assert.Equal("$500", Text("TowerCard(Clone)/Cost"));
        Do("tap TowerCard(Clone)/BuildButton");
        Assert.True(Battle.battleViewManager.buildConfirmationOverlay.activeSelf);
        // A frame passes before a site is tapped once the overlay is up.
        Frames(1);
        Do("tap TowerSite2");
        Assert.Equal("ArcherTower", Site(2).transform.GetChild(0).name);
        Do("tap TowerSite1");
        // Tapping another site moves the preview, so site 2 is left empty.
        Assert.Equal(0, Site(2).transform.childCount);
        Do("tap ConfirmBuild");
        // 600 minus the $500 tower leaves 100.
        Assert.Equal(100, (double)CapGameManager.money);
        var tower = Site(1).occupant;
        Assert.True(tower.isRepairing);
        Seconds(12);
        Assert.False(tower.isRepairing);
        Assert.Equal(tower.maxHealthPoints, tower.healthPoints);
        // The next building of this type costs 1000, double the first.
        Assert.Equal(1000, Battle.GetBuildingCost(tower));

        CapGameManager.AddMoney(1000);
        OpenBuildings();
        Do("tap TowerCard(Clone)/BuildButton");
        Do("tap CancelBuild");
        Frames(1);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<BattleTower>(), t => t.name == "ArcherTower" && t.isPlayer);
        // Cancelling builds no second tower and charges nothing, so 100 + 1000 is unchanged.
        Assert.Equal(1100, (double)CapGameManager.money);
    }

    [Fact]
    public void ADamagedTowerIsRepairedForMoneyOnceTheFightingHasStopped()
    {
        StartMain();
        var barracks = (BattleTower)BattleTower.LoadInstance(3);
        barracks.PlaceAtSite(Site(3), false, false);
        barracks.StartBuild(false);
        Seconds(11);
        barracks.ApplyDamage(100);
        Assert.Equal(5, barracks.healthPoints, 3);
        Frames(2);
        // Right after the hit the fighting counts as ongoing, so no repair is offered yet.
        Assert.False(Player.Find("RepairIndicator(Clone)"));
        Seconds(10.5f);
        // The offer appears 10.5 s later and costs 500, so 600 leaves 100 once paid.
        Assert.StartsWith("500", Text("RepairIndicator(Clone)/Cost"));
        CapGameManager.AddMoney(600);
        Do("tap RepairIndicator(Clone)");
        Assert.Equal(100, (double)CapGameManager.money, 3);
        Assert.True(barracks.isRepairing);
        Seconds(6);
        Assert.Equal(barracks.maxHealthPoints, barracks.healthPoints);
    }

    [Fact]
    public void ABuildingIsRemovedFromItsSite()
    {
        StartMain();
        var barracks = (BattleTower)BattleTower.LoadInstance(3);
        barracks.PlaceAtSite(Site(3), false, false);
        barracks.StartBuild(false);
        Frames(1);
        OpenBuildings();
        Do("tap RemoveBuildingsButton");
        Assert.True(Battle.battleViewManager.removeConfirmationOverlay.activeSelf);
        Frames(1);
        // Until a site is chosen, the remove button is not shown.
        Assert.False(Player.Find("RemoveBuilding"));
        Do("tap TowerSite3");
        Do("tap RemoveBuilding");
        Assert.False(Site(3).isOccupied);
        Assert.False(Battle.battleViewManager.removeConfirmationOverlay.activeSelf);
    }

    [Fact]
    public void UpgradesBoughtWithMoneyChangeTheSoldiersAndCanBeTurnedOffAndOn()
    {
        StartMain();
        CapGameManager.AddMoney(6000);
        Do("tap UpgradesButton");
        Do("tap SoldierUpgradesButton");
        Do("tap Sharper Barbarian Weapons/BuyButton");
        Assert.Equal(1.2, BattleManager.playerModifiers.attackDamageModifierArray[0], 6);
        // The upgrade cost 500 of the 6000.
        Assert.Equal(5500, (double)CapGameManager.money);

        Do("tap Sharper Barbarian Weapons/OffButton");
        Do("tap ConfirmButton");
        Assert.Equal(1, BattleManager.playerModifiers.attackDamageModifierArray[0], 6);
        Assert.Equal(0, (int)Battle.playerQueues[0].totalAmount);
        // Turning the upgrade off empties the barbarian queue and pays back 80 / 2 × (1 + 0.5 +
        // 0.25) = 70, so the balance becomes 5570.
        Assert.Equal(5500 + 80 / 2.0 * (1 + 0.5 + 0.25), (double)CapGameManager.money, 6);
        Do("tap Sharper Barbarian Weapons/OnButton");
        Do("tap ConfirmButton");
        Assert.Equal(1.2, BattleManager.playerModifiers.attackDamageModifierArray[0], 6);

        Do("tap BuildingUpgradesButton");
        Assert.False(BuildingUpgrade.IsAutoDeployPurchased(0));
        Do("tap Auto Deploy Barbarians/BuyButton");
        Assert.True(BuildingUpgrade.IsAutoDeployPurchased(0));
    }

    [Fact]
    public void TurningAnUpgradeOffWithdrawsOnlyTheSoldiersOfItsType()
    {
        StartMain();
        Battle.playerQueues[1].Unlock();
        Battle.playerQueues[1].totalAmount = 2;
        PurchaseableUpgrade.upgradeList.First(u => u.name == "Tougher Barbarian Armor").Buy(false);
        Do("tap AttackButton(Clone)");
        Do("key Q");
        Do("key W");
        Seconds(2);
        Do("tap UpgradesButton");
        Do("tap SoldierUpgradesButton");
        Do("tap Tougher Barbarian Armor/OffButton");
        Do("tap ConfirmButton");
        Frames(1);
        var soldiers = UnityEngine.Object.FindObjectsOfType<Soldier>().Where(s => s.enabled && s.isPlayer).ToArray();
        // Only the archer stays in the field; the barbarian of the switched-off upgrade is
        // withdrawn.
        Assert.Equal(new[] { "ArcherSoldier(Clone)" }, soldiers.Select(s => s.name));
    }

    [Fact]
    public void AnUpgradeTheMoneyDoesNotReachIsOfferedInTheStoreAndStaysUnpaid()
    {
        StartMain();
        Do("tap UpgradesButton");
        Do("tap BuildingUpgradesButton");
        Do("tap Auto Deploy Barbarians/Building Upgrade/BuyButton");
        // With no money, the building upgrade is requested as a store purchase under the battle's
        // building id.
        Assert.Contains(Battle.buildingIapID, Unibiller.requestedPurchases);
        Frames(2);
        // Two frames with the request pending still grant nothing.
        Assert.False(BuildingUpgrade.IsAutoDeployPurchased(0));
        // Only the billing service's own completion grants it.
        Unibiller.RaisePurchaseComplete(new PurchasableItem { Id = Battle.buildingIapID }, "receipt");
        Assert.True(BuildingUpgrade.IsAutoDeployPurchased(0));
    }

    [Fact]
    public void TheUnitsPanelShowsSoldiersBuildingsAndSiegeTabs()
    {
        StartMain();
        Do("tap BattleUnitsButton");
        // Four soldier cards, at least one of them marked as locked.
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<SoldierStatsUI>().Length);
        Assert.Equal("Locked", Text("SoldierCard(Clone)/Locked"));
        Do("tap BuildingsButton");
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<SoldierStatsUI>());
        // The four tower cards are compared by name with order ignored.
        Assert.Equal(new[] { "ArcherTower", "WizardTower", "Barracks", "Gate" }.OrderBy(n => n), UnityEngine.Object.FindObjectsOfType<TextMesh>().Where(t => t.name == "Name" && t.transform.parent.name == "TowerCard(Clone)").Select(t => t.text).OrderBy(n => n));
        Assert.True(Player.Find("RemoveBuildingsButton"));
        Do("tap SiegeEquipmentButton");
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<TextMesh>(), t => t.text == "Coming Soon!");
    }

    [Fact]
    public void TheViewButtonSwitchesOverviewAndBattleViewAndBuildingLooksFromAbove()
    {
        StartMain();
        var follow = ViewManager.instance.mainCamera.GetComponent<CameraFollowSmooth>();
        Assert.Equal(ViewManager.Mode.FreeMovement, ViewManager.instance.GetMode());
        Do("tap ViewButton");
        Assert.Equal(ViewManager.Mode.Overview, ViewManager.instance.GetMode());
        // Overview turns the camera's follow script off, and free movement turns it back on.
        Assert.False(follow.enabled);
        Do("tap ViewButton");
        Assert.Equal(ViewManager.Mode.FreeMovement, ViewManager.instance.GetMode());
        Assert.True(follow.enabled);
        var height = follow.heightFromTarget;
        CapGameManager.AddMoney(600);
        Do("tap BattleUnitsButton");
        Do("tap BuildingsButton");
        Do("tap TowerCard(Clone)/BuildButton");
        Frames(2);
        // Placing a building raises the camera above its free-movement height.
        Assert.True(follow.heightFromTarget > height);
    }
}

public class BattleEndTests : BattleWorld
{
    [Fact]
    public void WithdrawingAllBringsTheSoldiersHomeAndNobodyHavingWonIsADraw()
    {
        StartMain();
        Attack(2);
        Seconds(2);
        // An arrow has just hit an enemy: the withdrawal holds all the same.
        Battle.lastTimeEnemyWasAttacked = Time.time;
        Do("tap WithdrawButton");
        Frames(1);
        Assert.True(Battle.hasPlayerWithdrawn);
        // The sixty-second countdown reads 59 one frame after the withdrawal.
        Assert.Equal("Player Withdraw: 59", Battle.battleStateIndicator.text);
        Assert.All(Soldiers(true), s => Assert.True(s.isWithdrawing));
        RunUntil(() => !Battle.isBattleUnderway, 30);
        Assert.True(Battle.drawSign.activeSelf);
        Assert.False(Battle.victorySign.activeSelf || Battle.defeatSign.activeSelf);
        // All three barbarians are back in the reserve.
        Assert.Equal(3, Battle.playerQueues[0].amountRemaining);
    }

    [Fact]
    public void ABattleEndsSixtySecondsAfterAWithdrawalWhateverIsStillOut()
    {
        StartMain();
        Attack(1);
        Seconds(1);
        // A soldier with zero speed can never get home, so only the sixty-second limit can end the
        // battle.
        Soldiers(true)[0].GetComponent<NavMeshAgent>().speed = 0;
        Do("tap WithdrawButton");
        Seconds(59);
        // Still running at 59 s and over by 61 s; the stranded soldier is gone and still counted
        // back into the reserve.
        Assert.True(Battle.isBattleUnderway);
        Seconds(2);
        Assert.False(Battle.isBattleUnderway);
        Assert.Empty(Soldiers(true));
        Assert.Equal(3, Battle.playerQueues[0].amountRemaining);
    }

    [Fact]
    public void AWonDefenceEndsSixtySecondsOnWhenBothSidesWithdrewTogether()
    {
        StartMain();
        CapGameManager.instance.enterprises[1].SetQuantity(1);
        CapGameManager.instance.competitors[0].SetDestroyed();
        Frames(2);
        EnemyAttackTimer.DoEnemyAttack(1);
        Seconds(0.5f);
        Do("key Q");
        // Waits until every enemy queue has sent out all its units, so the kills below leave no
        // enemy in reserve.
        RunUntil(() => Battle.enemyQueues.All(q => q.amountDeployed >= q.totalAmount), 30);
        // The defender is held still so that it is still out when the enemies die.
        Soldiers(true)[0].GetComponent<NavMeshAgent>().speed = 0;
        foreach (var enemy in Soldiers(false)) enemy.ApplyDamage(1e6);
        Frames(2);
        Assert.True(Battle.victorySign.activeSelf);
        // Victory is shown at once, but the battle itself closes only within the sixty seconds
        // that follow.
        Seconds(61);
        Assert.False(Battle.isBattleUnderway);
        Assert.Empty(errors);
    }

    [Fact]
    public void LosingTheHighestSettlementIsADefeatAndGivesBackTheBaseItWasWonFrom()
    {
        StartMain();
        var firstBase = SettlementOutput.targetOpponentSettlement.battleTower.baseObject;
        for (var i = 0; i < 5; i++)
        {
            SettlementOutput.targetOpponentSettlement.battleTower.ApplyDamage(1e6);
            Frames(1);
        }
        Seconds(6);
        Assert.Equal("Player", firstBase.tag);
        // Five fallen settlements bring the base over and make site 5 the highest one the player
        // holds.
        Assert.Equal(5, CapGameManager.GetHighestPlayerActiveSiteIndex());

        EnemyAttackTimer.DoEnemyAttack(5);
        Frames(1);
        CapGameManager.GetActiveBuildingAtSite(5).GetComponent<BattleTower>().ApplyDamage(1e6);
        Frames(2);
        Assert.True(Battle.defeatSign.activeSelf);
        // Losing site 5 takes away the sixth enterprise, brings back the fifth competitor and
        // returns the base to Untagged.
        Assert.Equal(0, (int)CapGameManager.instance.enterprises[5].quantity);
        Assert.False(CapGameManager.instance.competitors[4].isDestroyed);
        Assert.Equal("Untagged", firstBase.tag);
        Assert.Equal("Base lost!", Text("AchievementIndicator/Title"));
    }

    [Fact]
    public void BarracksTrainByThemselvesAndDeployWhatTheAutoDeployUpgradeAllows()
    {
        StartMain();
        CapGameManager.AddMoney(1e6);
        var barracks = BattleTower.LoadInstance(3);
        barracks.PlaceAtSite(Site(3), false, false);
        barracks.StartBuild(false);
        Seconds(11);
        Do("tap BattleUnitsButton");
        Assert.False(Battle.IsTrainingSoldier(0));
        for (var i = 0; i < 4; i++) Do("tap AutoTrainPlus");
        // Four taps bring the auto-train setting to 5, and training starts on the next frame.
        Assert.Equal(5, Battle.GetSoldierAutoTrainingSetting(0));
        Frames(1);
        Assert.True(Battle.IsTrainingSoldier(0));
        PurchaseableUpgrade.upgradeList.First(u => u.name == "Auto Deploy Barbarians").Buy(false);
        Frames(1);
        Do("tap AutoDeployPlus");
        Do("tap AutoDeployPlus");
        Assert.Equal(2, Battle.GetSoldierAutoDeploySetting(0));
        Do("tap CloseButton");
        Do("tap AttackButton(Clone)");
        Frames(3);
        // Two taps allow two automatic deployments, and both soldiers come from a spawn area
        // inside the barracks.
        Assert.Equal(2, Soldiers(true).Length);
        Assert.All(Soldiers(true), s => Assert.Equal(BattleTower.Type.Barracks, s.startingLocationObject.GetComponent<SpawnArea>().containingTower.type));
    }

    [Fact]
    public void DebugKeysAddUnitsChangeSpeedAndCallAnAttackOnlyWhenSwitchedOn()
    {
        StartMain();
        // With debug keys off this press adds nothing: the total after the later press is 4, one
        // above the starting 3.
        Do("key Keypad1");
        Engine.Key(KeyCode.LeftShift, true);
        // Shift+F starts nothing until debugKeys is set, and afterwards it sets off an enemy
        // attack.
        Do("key F");
        Assert.False(Battle.isBattleUnderway);
        CapGameManager.instance.debugKeys = true;
        Do("key F");
        Engine.Key(KeyCode.LeftShift, false);
        Assert.True(Battle.isEnemyAttacking);
        Do("key Keypad1");
        Frames(1);
        Assert.Equal(4, (int)Battle.playerQueues[0].totalAmount);
        Do("key Alpha9");
        Assert.Equal(2, Time.timeScale);
        Do("key Alpha8");
        // Alpha9 doubles the time scale and Alpha8 puts it back to 1.
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void TheTestHarnessesStartABattleFireProjectilesAndExplode()
    {
        StartMain();
        var enemy = UnityEngine.Object.FindObjectsOfType<BattleTower>().First(t => !t.isPlayer && !t.isSettlement);
        var harness = Engine.Build(() =>
        {
            var go = new GameObject("TestBattleButton") { layer = 5 };
            go.AddComponent<BoxCollider>();
            go.transform.position = new Vector3(-4, -3, -1);
            go.AddComponent<ButtonIn3D>();
            var test = go.AddComponent<TestBattle>();
            test.playerTowers = new[] { CapGameManager.GetActiveBuildingAtSite(0).GetComponent<BattleTower>() };
            test.enemyTowers = new[] { enemy };
            return test;
        });
        Frames(1);
        Do("tap TestBattleButton");
        Assert.True(Battle.isBattleUnderway);
        // The harness fills the barbarian queue to 99 and aims at the enemy tower it was given.
        Assert.Equal(99, (int)Battle.playerQueues[0].totalAmount);
        Assert.Same(enemy, Battle.playerTarget);

        // Target and launcher stand at x 2000, away from the battlefield and 8 units apart along
        // z.
        var target = Make("Target", g => g.transform.position = new Vector3(2000, 0, 8), typeof(BoxCollider));
        var arrow = Engine.Asset(() =>
        {
            var go = new GameObject("Arrow");
            go.AddComponent<Rigidbody>();
            go.AddComponent<SphereCollider>().radius = 0.2f;
            return go;
        });
        var launcher = Make("Launcher", g =>
        {
            g.transform.position = new Vector3(2000, 0, 0);
            var test = g.GetComponent<ProjectileTest>();
            test.target = target;
            test.projectilePrefab = arrow;
        }, typeof(BoxCollider), typeof(ProjectileTest));
        // Passes once an arrow clone comes within 1 unit of the target in under 3 s.
        RunUntil(() => UnityEngine.Object.FindObjectsOfType<Rigidbody>().Any(r => r.name == "Arrow(Clone)" && Vector3.Distance(r.transform.position, target.transform.position) < 1), 3);

        var broken = Make("Broken");
        broken.SetActive(false);
        var crate = Make("Crate", g =>
        {
            var boom = g.GetComponent<ExplodableObject>();
            boom.objectToActivate = broken;
            boom.explosionForce = 500;
            boom.explosionRadius = 5;
        }, typeof(ExplodableObject));
        var whole = Make("Whole");
        whole.transform.parent = crate.transform;
        crate.GetComponent<ExplodableObject>().objectToDisable = whole;
        // The piece has gravity off, so any velocity it gains comes from the blast.
        var piece = Make("Piece", g => { g.AddComponent<BoxCollider>(); g.AddComponent<Rigidbody>().useGravity = false; g.transform.position = new Vector3(1, 0, 0); });
        piece.transform.parent = crate.transform;
        Frames(1);
        crate.GetComponent<ExplodableObject>().Explode(Vector3.zero);
        Frames(2);
        Assert.True(broken.activeSelf);
        Assert.False(whole.activeSelf);
        // The blast at the origin pushes the piece at x = 1 away along +x, shows the broken object
        // and hides the whole one.
        Assert.True(piece.GetComponent<Rigidbody>().velocity.x > 0);
    }
}
