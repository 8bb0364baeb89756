// The battle part of the main scene: BattleManager with its timer, base loader and save object, the battle view,
// signs, buttons and overlays, the player's base around the enterprise sites, and the prefabs that Resources.Load
// names (soldiers, towers, landscapes, bases, buttons and indicators). Only what the battle code reaches.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Internal;

public static partial class Scenes
{
    /// <summary>
    /// Layer given to every tower site that Site makes, in the player's base and in the enemy bases
    /// alike.
    /// </summary>
    const int SiteLayer = 13;
    /// <summary>
    /// Shared meter prefab that soldiers, towers and settlements store in their meter field. Tower,
    /// MakeSettlement and the soldier factories read it when they run, so RegisterBattlePrefabs
    /// must have assigned it before any of them is called, or they store null.
    /// </summary>
    static GameObject meterPrefab;

    /// <summary>
    /// Writes a non-public instance field by reflection. GetField returns null when the runtime
    /// type has no such field, so a misspelt name makes SetValue throw a NullReferenceException
    /// rather than doing nothing.
    /// </summary>
    static void SetPrivate(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Registers the battle prefabs under the Resources paths the battle code loads: meter,
    /// soldiers, towers, buttons, indicators and landscapes. meterPrefab is assigned first because
    /// the soldier and tower factories read it.
    /// </summary>
    static void RegisterBattlePrefabs()
    {
        meterPrefab = Engine.Asset(() =>
        {
            var meter = Node("Meter", null);
            meter.layer = UiLayer;
            var bar = Bar("MeterBar", meter.transform, 0, 0);
            // The meter's bar gets a ButtonIn3D and a flat box collider, 1 wide, 0.15 high and 0.1
            // deep.
            bar.gameObject.AddComponent<ButtonIn3D>();
            bar.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 0.15f, 0.1f);
            return meter;
        });
        // Each tuple is prefab name, display name, type, health, damage per attack and cost. The
        // player and enemy arrays are read in step: entry i of each gets soldierIndex i, so
        // Barbarian and Goblin both get index 0, and Wizard and Evil Wizard both get index 3.
        var players = new[] { ("BarbarianSoldier", "Barbarian", Soldier.Type.HandToHand, 10.0, 2.0, 10.0),
            ("ArcherSoldier", "Archer", Soldier.Type.Archer, 6.0, 1.5, 50.0), ("KnightSoldier", "Knight", Soldier.Type.HandToHand, 25.0, 4.0, 200.0),
            ("WizardSoldier", "Wizard", Soldier.Type.Wizard, 8.0, 5.0, 1000.0) };
        var enemies = new[] { ("GoblinSoldier", "Goblin", Soldier.Type.HandToHand, 8.0, 1.5, 10.0),
            ("YetiGiant", "Yeti", Soldier.Type.HandToHand, 30.0, 4.0, 200.0), ("SwampySoldier", "Swampy", Soldier.Type.Archer, 6.0, 1.0, 50.0),
            ("EvilWizardSoldier", "Evil Wizard", Soldier.Type.Wizard, 8.0, 4.0, 1000.0) };
        // The bound of 4 must equal the length of both arrays; a shorter array would throw
        // IndexOutOfRangeException.
        for (var i = 0; i < 4; i++)
        {
            RegisterSoldier(players[i], i, "Player");
            // The tag sets the army: RegisterSoldier tags the prefab with it and words the
            // description from it.
            RegisterSoldier(enemies[i], i, "Untagged");
        }
        // Each tuple is prefab name, type, cost and description, the order Tower takes them in.
        var towers = new[] { ("ArcherTower", BattleTower.Type.ArcherTower, 500.0, "Archers shoot from its top."),
            ("WizardTower", BattleTower.Type.WizardTower, 2000.0, "Wizards cast from its top."),
            ("Barracks", BattleTower.Type.Barracks, 1000.0, "Trains soldiers by itself and sends them out."),
            ("Gate", BattleTower.Type.Gate, 50.0, "Holds the road.") };
        // The foreach variable is fresh on each pass, so each lambda builds its own tower rather
        // than the last one. Paths are "BattleTowers/" plus the prefab name, the same paths Site
        // loads, so this must run before any Site call that passes a prefab.
        foreach (var tower in towers) Engine.RegisterPrefab("BattleTowers/" + tower.Item1, () => Tower(tower.Item1, tower.Item2, tower.Item3, tower.Item4));

        Engine.RegisterPrefab("AttackButton", () => Button("AttackButton", null, 0, 0, 0.8f, 0.5f).gameObject);
        Engine.RegisterPrefab("ReplaceIndicator", () => Text("ReplaceIndicator", null, 0, 0, "Replace").gameObject);
        Engine.RegisterPrefab("RepairIndicator", () =>
        {
            var repair = Button("RepairIndicator", null, 0, 0, 0.8f, 0.5f);
            Text("Cost", repair.transform, 0, 0.4f);
            Text("Time", repair.transform, 0, -0.4f);
            return repair.gameObject;
        });
        Engine.RegisterPrefab("BattleQueueButton", () =>
        {
            var queue = Button("BattleQueueButton", null, -6.2f, -2.2f, 0.9f, 0.9f);
            // Puts the queue button at world z -1, nearer the UI camera at z -10, with the same x
            // and y.
            queue.transform.position = new Vector3(-6.2f, -2.2f, -1);
            Text("Amount", queue.transform, 0, 0.6f);
            Node("Frame", queue.transform);
            Node("Shadow", queue.transform);
            Bar("TrainingBar", queue.transform, 0, -0.55f).transform.localScale = new Vector3(0.45f, 1, 1);
            // Local y is 0.55 - 1.9 = -1.35, which puts the train button below the queue button's
            // centre.
            Button("TrainButton", queue.transform, 0, 0.55f - 1.9f, 0.9f, 0.3f);
            return queue.gameObject;
        });
        // Both landscapes share one spot, x 1024 (CityX + 24), y -0.1 and z 40. BuildBattle writes
        // the matching count of 2 into numberOfLandscapes.
        Engine.RegisterPrefab("Landscapes/Meadow", () => Node("Meadow", null, CityX + 24, -0.1f, 40));
        Engine.RegisterPrefab("Landscapes/Desert", () => Node("Desert", null, CityX + 24, -0.1f, 40));
    }

    /// <summary>
    /// Registers one soldier prefab under "Soldiers/" plus its prefab name. The factory adds a
    /// capsule collider, physics, navigation, animation and bot control, then copies the tuple into
    /// the Soldier fields. Ranged types also get shooting settings and a projectile prefab.
    /// </summary>
    static void RegisterSoldier((string prefab, string name, Soldier.Type type, double health, double damage, double cost) data, int index, string tag)
    {
        Engine.RegisterPrefab("Soldiers/" + data.prefab, () =>
        {
            var soldier = Node<Soldier>(data.prefab, null);
            var go = soldier.gameObject;
            go.tag = tag;
            go.AddComponent<MeshRenderer>().sharedMaterial = Mat(data.prefab);
            var capsule = go.AddComponent<CapsuleCollider>();
            // The capsule is 2 high with its centre at y 1, so it spans y 0 to 2 above the
            // object's origin.
            capsule.center = new Vector3(0, 1, 0);
            capsule.radius = 0.5f;
            capsule.height = 2;
            // Gravity is off, so the Rigidbody does not pull the soldier down.
            go.AddComponent<Rigidbody>().useGravity = false;
            go.AddComponent<NavMeshAgent>();
            go.AddComponent<Animator>();
            go.AddComponent<SoldierBotControl>();
            soldier.soldierIndex = index;
            soldier.type = data.type;
            soldier.displayName = data.name;
            // For example, the Knight tagged "Player" gets "A knight of the player's army.", and
            // the Goblin, whose tag is not "Player", gets "A goblin of the rival army."
            soldier.description = "A " + data.name.ToLowerInvariant() + " of the " + (tag == "Player" ? "player's army." : "rival army.");
            soldier.cost = data.cost;
            soldier.baseMaxHealthPoints = data.health;
            soldier.baseDamagePerAttack = data.damage;
            soldier.meter = meterPrefab;
            soldier.deathParticles = Engine.Asset(() => Node<ParticleSystem>("DeathParticles", null).gameObject).GetComponent<ParticleSystem>();
            // Projectiles attach to a child 1.5 above the soldier's origin.
            soldier.projectileAttachPoint = Node("AttachPoint", go.transform, 0, 1.5f).transform;
            // Only Archer and Wizard types enter this branch; hand-to-hand soldiers leave these
            // fields untouched.
            if (data.type != Soldier.Type.HandToHand)
            {
                soldier.maxShootingDistance = 25;
                soldier.minSoldierShootingDistance = 5;
                soldier.projectileVelocity = 30;
                soldier.projectileFireDelay = 0.3f;
                // Wizards have 2 secondsPerAttack and archers 1.5. Wizards get a building damage
                // multiplier of 3, archers 0.
                soldier.secondsPerAttack = data.type == Soldier.Type.Wizard ? 2 : 1.5;
                soldier.buildingDamageMultiplier = data.type == Soldier.Type.Wizard ? 3 : 0;
                soldier.projectilePrefab = Engine.Asset(() =>
                {
                    // Wizards shoot a Fireball and archers an Arrow, each with a Rigidbody and a
                    // sphere collider of radius 0.3.
                    var projectile = Node<Projectile>(data.type == Soldier.Type.Wizard ? "Fireball" : "Arrow", null);
                    projectile.gameObject.AddComponent<Rigidbody>();
                    projectile.gameObject.AddComponent<SphereCollider>().radius = 0.3f;
                    return projectile.gameObject;
                });
            }
            return go;
        });
    }

    /// <summary>A battle tower: a box with its meter prefab and, on towers that hold soldiers, a spawn area.</summary>
    static GameObject Tower(string name, BattleTower.Type type, double cost, string description)
    {
        var tower = Node<BattleTower>(name, null);
        tower.tag = "Player";
        tower.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat(name);
        var box = tower.gameObject.AddComponent<BoxCollider>();
        box.size = new Vector3(3, 4, 3);
        // The 3 by 4 by 3 box is centred at y 2, so it spans y 0 to 4, and the top spawn areas at
        // y 4 sit on its top face.
        box.center = new Vector3(0, 2, 0);
        tower.type = type;
        tower.cost = cost;
        tower.displayName = name;
        tower.description = description;
        // Gates get 20 base health and the other three types 10.
        tower.baseMaxHealthPoints = type == BattleTower.Type.Gate ? 20 : 10;
        tower.meter = meterPrefab;
        if (type != BattleTower.Type.Gate)
        {
            // Archer and wizard towers get a matching area on top at y 4, and the barracks falls
            // through to Ground. For example, a Barracks gets kind Ground and its area at (0, 0,
            // -3).
            var kind = type == BattleTower.Type.ArcherTower ? SpawnArea.Type.Archer : type == BattleTower.Type.WizardTower ? SpawnArea.Type.Wizard : SpawnArea.Type.Ground;
            tower.spawnAreas = new[] { Area(tower.transform, kind, kind == SpawnArea.Type.Ground ? new Vector3(0, 0, -3) : new Vector3(0, 4, 0)) };
        }
        else tower.spawnAreas = new SpawnArea[0];
        return tower.gameObject;
    }

    static SpawnArea Area(Transform parent, SpawnArea.Type type, Vector3 position)
    {
        // Areas are named after their type, such as "GroundArea" or "ArcherArea". Their 2 by 1 by
        // 2 box is a trigger, so it reports overlaps without blocking movement.
        var area = Node<SpawnArea>(type + "Area", parent, position.x, position.y, position.z);
        area.type = type;
        var box = area.gameObject.AddComponent<BoxCollider>();
        box.size = new Vector3(2, 1, 2);
        box.isTrigger = true;
        return area;
    }

    /// <summary>The settlement a building level is: a tower with a Settlement and a ground spawn area in front.</summary>
    static void MakeSettlement(GameObject building)
    {
        var tower = building.AddComponent<BattleTower>();
        building.AddComponent<Settlement>();
        // A settlement holds no archers or wizards: an archer that walks into it must not mount it.
        tower.type = BattleTower.Type.Gate;
        // Health is 10, not the 20 that Tower gives a real gate.
        tower.baseMaxHealthPoints = 10;
        tower.meter = meterPrefab;
        // The ground area sits at z -3, where Tower puts a barracks' area.
        tower.spawnAreas = new[] { Area(building.transform, SpawnArea.Type.Ground, new Vector3(0, 0, -3)) };
    }

    static BattleTowerSite Site(Transform parent, int id, BattleTower.Type type, float x, float z, string tag, string prefab = null)
    {
        var site = Node<BattleTowerSite>("TowerSite" + id, parent, x, 0, z);
        site.gameObject.layer = SiteLayer;
        site.tag = tag;
        // The id comes from the caller: the player's sites use 1 to 4 and the enemy bases
        // number*10 + 1 and + 2 (11, 12, 21, 22), so no two sites share an id.
        site.uniqueID = id;
        site.type = type;
        site.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat("Site");
        var box = site.gameObject.AddComponent<BoxCollider>();
        box.size = new Vector3(3, 4, 3);
        box.center = new Vector3(0, 2, 0);
        site.gameObject.AddComponent<ButtonIn3D>();
        // Given a prefab name, the site keeps the BattleTower component loaded from
        // "BattleTowers/" plus that name. Resources.Load returns null for an unknown path, and
        // GetComponent on that null then throws.
        if (prefab != null) site.prefabToInstallAtLoad = ((GameObject)Resources.Load("BattleTowers/" + prefab)).GetComponent<BattleTower>();
        return site;
    }

    /// <summary>An enemy base: five competitor sites and two defended tower sites.</summary>
    static GameObject Base(int number, int firstCompetitor)
    {
        // Base 1 sits at z 60 and base 2 at z 100 (20 + number * 40), both at x CityX.
        var root = Node("Base " + number, null, CityX, 0, 20 + number * 40);
        // Five competitor sites, 12 apart on x (0 to 48), numbered from firstCompetitor: base 1
        // gets CompetitorSite1 to 5 and base 2 CompetitorSite6 to 10.
        for (var i = 0; i < 5; i++) Node("CompetitorSite" + (firstCompetitor + i), root.transform, i * 12, 0, 0);
        // Enemy sites are "Untagged" and hold an archer tower and a wizard tower to install at
        // load.
        Site(root.transform, number * 10 + 1, BattleTower.Type.ArcherTower, 6, -8, "Untagged", "ArcherTower");
        Site(root.transform, number * 10 + 2, BattleTower.Type.WizardTower, 30, -8, "Untagged", "WizardTower");
        return root;
    }

    /// <summary>
    /// Builds the battle objects and wires them into the managers. It reads what earlier BuildMain
    /// steps made: game.buildingSites from BuildCity, game.upgradesButton from BuildHud and
    /// game.genericOverlay from BuildOverlays. Run before those steps, these reads would throw on
    /// null.
    /// </summary>
    static void BuildBattle(BattleManager battle, BattleViewManager battleView, CapGameManager game, ViewManager view, Camera cityCamera, Transform uiCamera)
    {
        var background = uiCamera.gameObject.AddComponent<GradientBackground>();
        // Three background bands at local y 3.3, 0 and -3.3, 50 along the UI camera's local z;
        // localPosition replaces the position passed to Quad.
        for (var i = 0; i < 3; i++) Quad("Band" + i, uiCamera, 0, 4 - i * 4, 14, 4, false).transform.localPosition = new Vector3(0, 3.3f - i * 3.3f, 50);
        Node("CloudSphere", cityCamera.transform, 0, 30, 0);
        var light = Node<Light>("DirectionalLight", null);
        Node<MaterialSwitcher>("MaterialSwitcher", null).targetMaterial = Mat("Enemy");
        Node<TerritoryMarker>("EnemyTerritory", null, CityX + 24, 0, 80).transform.localScale = new Vector3(80, 40, 60);
        Node<SettlementOutput>("SettlementOutput", null);

        var playerBase = Node("PlayerBase", null, CityX, 0, 0);
        playerBase.tag = "Player";
        // Moves the game's building sites under PlayerBase. Setting transform.parent keeps world
        // position, so the sites stay where BuildCity put them.
        foreach (var site in game.buildingSites) site.transform.parent = playerBase.transform;
        // Four player sites, one per tower type, in a row at z 24 with x 6, 18, 30 and 42. None
        // has a tower to install.
        Site(playerBase.transform, 1, BattleTower.Type.ArcherTower, 6, 24, "Player");
        Site(playerBase.transform, 2, BattleTower.Type.WizardTower, 18, 24, "Player");
        Site(playerBase.transform, 3, BattleTower.Type.Barracks, 30, 24, "Player");
        Site(playerBase.transform, 4, BattleTower.Type.Gate, 42, 24, "Player");
        // Runs after the four Site calls, so each of their ButtonIn3D components gets the city
        // camera as its input camera.
        foreach (var site in AltaNix.Utilities.FindChildrenOfType<BattleTowerSite>(playerBase)) site.GetComponent<ButtonIn3D>().inputCamera = cityCamera;

        var go = battle.gameObject;
        var timer = go.AddComponent<EnemyAttackTimer>();
        var bases = go.AddComponent<BaseLoader>();
        // Replaces the empty array that BuildMain assigned with one SerializedObject on the battle
        // object.
        game.loadSaveSerializeObjects = new[] { go.AddComponent<SerializedObject>() };
        // numberOfLandscapes is not public, so it is set by reflection. The value 2 matches the
        // two Landscapes prefabs.
        SetPrivate(battle, "numberOfLandscapes", 2);
        // Two base entries with one prefab each: base 1 holds competitor sites 1 to 5 and base 2
        // sites 6 to 10, ten in all, as many as EnterpriseCount.
        bases.bases = new[]
        {
            new BaseLoader.BaseArray { prefabs = new[] { Engine.Asset(() => Base(1, 1)) } },
            new BaseLoader.BaseArray { prefabs = new[] { Engine.Asset(() => Base(2, 6)) } },
        };

        // The HUD root sits at z -1 on the UI layer, and the battle buttons, state text and attack
        // meter hang from it.
        var hud = Node("BattleUI", null, 0, 0, -1).transform;
        hud.gameObject.layer = UiLayer;
        battle.withdrawButton = Button("WithdrawButton", hud, 4.6f, -2.6f);
        battle.battleStateIndicator = Text("BattleState", hud, 3, 4);
        battle.battleUnitsButton = Button("BattleUnitsButton", hud, 4.6f, -3.5f);
        timer.attackMeter = Bar("AttackMeter", hud, 1, 4);
        timer.attackTimerDuration = 600;
        battle.attackTargetIndicator = Text("AttackTarget", hud, 0, 0, "v").gameObject;
        battle.victorySign = Sign("VictorySign", "Victory!");
        battle.defeatSign = Sign("DefeatSign", "Defeat!");
        battle.drawSign = Sign("DrawSign", "Draw");
        battle.underAttackSign = Sign("UnderAttackSign", "Under attack!");
        // A dock for each active soldier: a 0.6 by 0.6 box collider, a health bar scaled to 0.3 on
        // x, and a withdraw button whose Flash starts disabled.
        battle.activeSoldierButtonPrefab = Engine.Asset(() =>
        {
            var dock = Node<ActiveSoldierButton>("SoldierDock", null, -2.4f, -3.7f, -1);
            dock.gameObject.layer = UiLayer;
            dock.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat("Dock");
            dock.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.1f);
            var health = Node("Health", dock.transform, 0, -0.4f);
            Node("Back", health.transform);
            Bar("Bar", health.transform, 0, 0).transform.localScale = new Vector3(0.3f, 1, 1);
            dock.withdrawButton = Button("WithdrawSoldier", dock.transform, 0, 0.45f, 0.5f, 0.3f);
            dock.withdrawButton.gameObject.AddComponent<Flash>().enabled = false;
            return dock.gameObject;
        }).GetComponent<ActiveSoldierButton>();

        // The upgrade tabs and the battle units panel go inside the generic overlay that
        // BuildOverlays made.
        var overlay = game.genericOverlay.transform;
        battle.soldierUpgradesButton = Button("SoldierUpgradesButton", overlay, 3, 3.5f);
        battle.buildingUpgradesButton = Button("BuildingUpgradesButton", overlay, 4.5f, 3.5f);
        battle.soldierUpgradeTemplate = Engine.Asset(() => BattleUpgradeItem<SoldierUpgrade>("SoldierUpgrade").gameObject);
        battle.buildingUpgradeTemplate = Engine.Asset(() => BattleUpgradeItem<BuildingUpgrade>("BuildingUpgrade").gameObject);
        // The iapId "upgrade" replaces the "store." id StoreItem would build, and the prefab has
        // no parent.
        battle.iapUpgradePrefab = Engine.Asset(() => StoreItem(null, "UpgradeStoreItem", 0, "Upgrade Pack", "Unlocks one upgrade", "upgrade").gameObject).GetComponent<PurchaseItem>();
        battle.battleUnitsOverlay = BattleUnits(overlay);

        // The battle view uses the city camera and the directional light made above.
        battleView.battleCamera = cityCamera;
        battleView.directionalLight = light;
        // uiObjects holds the parent of upgradesButton, which is the Menu root that BuildHud made.
        battleView.uiObjects = new[] { game.upgradesButton.transform.parent.gameObject };
        // Confirmation takes a name, a title, the cancel button's name and the confirm button's
        // name.
        battleView.buildConfirmationOverlay = Confirmation("BuildConfirmation", "Build here?", "CancelBuild", "ConfirmBuild");
        battleView.removeConfirmationOverlay = Confirmation("RemoveConfirmation", "Pick a building to remove", "DoneRemoving", "RemoveBuilding");
    }

    static GameObject Sign(string name, string text)
    {
        // Starts at world (0, 9, -3), above the UI camera's view of y -5 to 5, with MoveTo aimed
        // at y 2.5. The sign is created inactive.
        var sign = Text(name, null, 0, 9, text);
        sign.gameObject.layer = UiLayer;
        sign.transform.position = new Vector3(0, 9, -3);
        sign.gameObject.AddComponent<MoveTo>().moveToTargetPosition = new Vector3(0, 2.5f, -3);
        sign.gameObject.SetActive(false);
        return sign.gameObject;
    }

    static GameObject Confirmation(string name, string title, string cancel, string confirm)
    {
        // The overlay sits at z -4 on the UI layer, with its title at y 3 and cancel left of
        // confirm at y 2.2. It starts inactive.
        var overlay = Node(name, null, 0, 0, -4);
        overlay.layer = UiLayer;
        Text("Title", overlay.transform, 0, 3, title);
        Button(cancel, overlay.transform, -1.5f, 2.2f);
        Button(confirm, overlay.transform, 1.5f, 2.2f);
        overlay.SetActive(false);
        return overlay;
    }

    static T BattleUpgradeItem<T>(string name) where T : PurchaseableUpgrade, new()
    {
        var upgrade = UpgradeItem<T>(name);
        // The on and off buttons sit at local (4.5, 0), the same spot where UpgradeItem puts the
        // buy button.
        upgrade.onButton = Button("OnButton", upgrade.transform, 4.5f, 0);
        upgrade.offButton = Button("OffButton", upgrade.transform, 4.5f, 0);
        return upgrade;
    }

    /// <summary>The battle units panel with its tabs, and the card prefabs its Awake builds from.</summary>
    static GameObject BattleUnits(Transform overlay)
    {
        var panel = Node("BattleUnitsOverlay", overlay);
        // The panel is inactive before BattleUnitsUI is added, so Unity runs that component's
        // Awake only when the panel is activated. By then the prefab fields below are set.
        panel.SetActive(false);
        Button("SoldiersButton", panel.transform, -3, 3.5f);
        Button("BuildingsButton", panel.transform, -1.5f, 3.5f);
        Button("SiegeEquipmentButton", panel.transform, 0, 3.5f);
        var units = panel.AddComponent<BattleUnitsUI>();
        // The remove button sits in the tab row, which runs from x -3 to 1.5 in steps of 1.5, and
        // it starts hidden.
        units.removeBuildingsButton = Button("RemoveBuildingsButton", panel.transform, 1.5f, 3.5f);
        units.removeBuildingsButton.gameObject.SetActive(false);
        units.soldierIconPrefab = Engine.Asset(() =>
        {
            var icon = Node("UnitIcon", null);
            icon.layer = UiLayer;
            Text("Count", icon.transform, 0, -0.6f);
            // Four plain children, Part1 to Part4.
            for (var i = 1; i < 5; i++) Node("Part" + i, icon.transform);
            return icon;
        });
        units.soldierTrainUIPrefab = Engine.Asset(() =>
        {
            var card = Node<SoldierStatsUI>("SoldierCard", null);
            card.gameObject.layer = UiLayer;
            var t = card.transform;
            card.displayName = Text("Name", t, 0, 1.2f);
            card.description = Text("Description", t, 0, 0.9f);
            card.cost = Text("Cost", t, 1.5f, 0.5f);
            card.costName = Text("CostName", t, 2.5f, 0.5f);
            card.attackDamage = Text("AttackDamage", t, 0, 0.2f);
            card.attacksPerSecond = Text("AttacksPerSecond", t, 0, -0.1f);
            card.buildingDamageMultiplier = Text("BuildingDamage", t, 0, -0.4f);
            card.healthPoints = Text("HealthPoints", t, 0, -0.7f);
            // The train button and the training bar share local (2.2, -1.1). The bar also gets a
            // ButtonIn3D and a 2 by 0.2 box collider.
            card.trainButton = Button("TrainButton", t, 2.2f, -1.1f, 0.8f, 0.4f);
            card.trainingEnergyBar = Bar("TrainingBar", t, 2.2f, -1.1f);
            card.trainingEnergyBar.gameObject.AddComponent<ButtonIn3D>();
            card.trainingEnergyBar.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, 0.2f, 0.1f);
            card.trainingTimeRemaining = Text("TrainingTime", t, 2.2f, -1.4f);
            card.lockedText = Text("Locked", t, 0, -1.1f, "Locked");
            card.coinIcon = Quad("Coin", t, 1, 0.5f, 0.3f, 0.3f, false);
            // Plus and minus buttons flank their amount text: auto-train buttons at x -1.2 and
            // -2.2 around -1.7, auto-deploy buttons at 0.8 and -0.2 around 0.3.
            card.autoTrainPlusButton = Button("AutoTrainPlus", t, -1.2f, -1.5f, 0.3f, 0.3f);
            card.autoTrainMinusButton = Button("AutoTrainMinus", t, -2.2f, -1.5f, 0.3f, 0.3f);
            card.autoTrainAmount = Text("AutoTrainAmount", t, -1.7f, -1.5f);
            card.autoTrainLabel = Text("AutoTrainLabel", t, -1.7f, -1.2f);
            card.autoDeployPlusButton = Button("AutoDeployPlus", t, 0.8f, -1.5f, 0.3f, 0.3f);
            card.autoDeployMinusButton = Button("AutoDeployMinus", t, -0.2f, -1.5f, 0.3f, 0.3f);
            card.autoDeployAmount = Text("AutoDeployAmount", t, 0.3f, -1.5f);
            card.autoDeployLabel = Text("AutoDeployLabel", t, 0.3f, -1.2f);
            return card.gameObject;
        });
        units.battleTowerBuildUIPrefab = Engine.Asset(() =>
        {
            // The tower card has no component of its own, only named children laid out like the
            // soldier card's name, description and cost.
            var card = Node("TowerCard", null);
            card.layer = UiLayer;
            var t = card.transform;
            Quad("Background", t, 0, 0, 6, 3, false);
            Button("BuildButton", t, 2.2f, -1.1f, 0.8f, 0.4f);
            Text("Name", t, 0, 1.2f);
            Text("Description", t, 0, 0.9f);
            Text("Cost", t, 1.5f, 0.5f);
            Text("CostName", t, 2.5f, 0.5f);
            Text("HealthPoints", t, 0, 0.2f);
            Text("Supports", t, 0, -0.1f);
            Text("Extra", t, 0, -0.4f);
            Node("Extra1", t);
            Node("Extra2", t);
            Text("Warning", t, 0, -1.1f);
            return card;
        });
        return panel;
    }
}
