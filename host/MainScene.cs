// The game's main scene: the economy (CapGameManager with its view, panels, overlays, templates, buildings and sites),
// the time server and Kongregate objects, and the prefabs that Resources.Load names. The UI lives around the origin,
// seen by the orthographic UI camera (tagged MainCamera); the city lies at x 1000, seen by the city camera.
using System;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The number of enterprises, and in BuildMain also the number of competitors. It sizes the
    /// site arrays, the enterprise panels and the building colours.
    /// </summary>
    public const int EnterpriseCount = 10;
    /// <summary>
    /// Keeps the city 1000 units along x from the UI at the origin. The battle bases and landscapes
    /// are placed from it as well.
    /// </summary>
    const float CityX = 1000;

    /// <summary>
    /// Registers small prefabs under the names Resources.Load asks for. Each factory returns the
    /// root GameObject.
    /// </summary>
    static void RegisterMainPrefabs()
    {
        Engine.RegisterPrefab("AwardSelectButton", () => Button("AwardSelectButton", null, 0, 0).gameObject);
        Engine.RegisterPrefab("ScrollForMoreLabel", () => Text("ScrollForMoreLabel", null, 0, -3.4f, "scroll for more").gameObject);
        Engine.RegisterPrefab("SoldierInfoText", () => Text("SoldierInfoText", null, 0, 2).gameObject);
        Engine.RegisterPrefab("ShopperExclamation", () =>
        {
            var root = Node("ShopperExclamation", null);
            Text("Mark", root.transform, 0, 2.5f, "!");
            return root;
        });
        Engine.RegisterPrefab("EffectText", () =>
        {
            var text = Text("EffectText", null, 0, 0);
            text.gameObject.AddComponent<LookAt>();
            return text.gameObject;
        });
    }

    /// <summary>
    /// Builds the whole main scene in order. BuildBattle reads objects the city, HUD and overlay
    /// steps made (the building sites, the upgrades button and the generic overlay), so it must
    /// stay after them.
    /// </summary>
    static void BuildMain()
    {
        // At z -10 with orthographic size 5, the UI camera sees y -5 to 5, so the HUD rows at y
        // 4.6 and -4.5 fall just inside. The MainCamera tag makes Camera.main return this camera.
        var uiCamera = Node<Camera>("UICamera", null, 0, 0, -10);
        uiCamera.tag = "MainCamera";
        uiCamera.orthographic = true;
        uiCamera.orthographicSize = 5;

        var city = Node("City", null, CityX);
        // The look target is at world (1024, 0, 10). The city camera at (1024, 20, -20) shares its
        // x and starts 20 above and 30 behind it on z.
        var lookAt = Node("FreeViewLookAt", city.transform, 24, 0, 10);
        var cityCamera = Node<Camera>("City Camera", null, CityX + 24, 20, -20);
        // BuildCity later hands this follow target to the view manager as its free view look-at.
        var follow = cityCamera.gameObject.AddComponent<CameraFollowSmooth>();
        follow.target = lookAt.transform;
        follow.followMode = CameraFollowSmooth.FollowMode.TargetAngle;
        cityCamera.gameObject.AddComponent<MoveTo>();
        cityCamera.gameObject.AddComponent<LookAt>();
        cityCamera.gameObject.AddComponent<LerpAngle>();

        Node<ServerTime>("ServerTime", null);
        Node<Kongregate>("Kongregate", null);
        Node<FpsCounter>("FpsCounter", null).show = false;
        Node<AudioSource>("Music", null).gameObject.AddComponent<MusicManager>();

        // The battle parts come first, so each frame they update before the game manager rebuilds the overlay list
        // and before the view manager reads the view button.
        var battle = Node<BattleManager>("BattleManager", null);
        var battleView = Node<BattleViewManager>("BattleViewManager", null);
        // One object carries CapGameManager, ViewManager and Tutorials.
        var managerObject = Node("GameManager", null);
        var game = managerObject.AddComponent<CapGameManager>();
        var view = managerObject.AddComponent<ViewManager>();
        managerObject.AddComponent<Tutorials>();
        game.enterpriseCount = EnterpriseCount;
        // As many competitors as enterprises, matching the ten competitor sites BuildCity makes.
        game.competitorsCount = EnterpriseCount;
        game.gameVersion = "1.0";
        game.gameLogoMaterial = Mat("GameLogo");
        // Empty at first; BuildBattle replaces it with the battle object's SerializedObject.
        game.loadSaveSerializeObjects = new SerializedObject[0];

        BuildCity(game, view, city.transform, cityCamera);
        BuildHud(game, view);
        BuildPanels(view);
        BuildOverlays(game, view);
        BuildTemplates(game);
        BuildBattle(battle, battleView, game, view, cityCamera, uiCamera.transform);
        BuildPlatform();

        // The view manager takes the city camera as its main camera and the orthographic camera as
        // its UI camera.
        view.mainCamera = cityCamera;
        view.uiCamera = uiCamera;
        view.supportsAerialFixedMode = true;
        // The battle view manager drives the view manager itself (its Start, free view and panning).
        view.enabled = false;
    }

    static void BuildCity(CapGameManager game, ViewManager view, Transform city, Camera cityCamera)
    {
        // Six building levels; level n gets height n + 1, so heights run from 1 to 6.
        game.buildings = new GameObject[6];
        for (var level = 0; level < game.buildings.Length; level++)
        {
            // height is declared inside the loop, so each lambda keeps its own value. The for
            // variable level is one variable shared by every pass, and a lambda run later would
            // read its final value, 6.
            var height = 1 + level;
            game.buildings[level] = Engine.Asset(() =>
            {
                var building = Quad("Building" + height, null, 0, 0, 2, height);
                // Centring the collider at half the height puts its base at y 0; for example,
                // level 2 has height 3 and centre 1.5.
                building.GetComponent<BoxCollider>().center = new Vector3(0, height / 2f, 0);
                var colors = new Color[EnterpriseCount];
                // i / 9f runs from 0 to 1 over the ten entries: entry 0 is green, entry 9 yellow,
                // and entry 4 about 44% of the way between. Color.Lerp clamps t, so any entries
                // past 9 would stay yellow.
                for (var i = 0; i < colors.Length; i++) colors[i] = Color.Lerp(Color.green, Color.yellow, i / 9f);
                building.AddComponent<ColorSwitcher>().colorSwitchSets = new[] { new ColorSwitcher.ColorSwitchSet { colorArray = colors } };
                // Each level becomes a settlement, which reads meterPrefab as set by
                // RegisterBattlePrefabs.
                MakeSettlement(building);
                return building;
            });
        }
        game.buildingSites = new GameObject[EnterpriseCount];
        game.competitorSites = new GameObject[EnterpriseCount];
        for (var i = 0; i < EnterpriseCount; i++)
        {
            // Sites go in two rows of five, 12 apart: column i % 5 gives x 0 to 48 and row i / 5
            // gives z 0 or 12. For example, i = 7 gives BuildingSite8 at local (24, 0, 12).
            // Competitor sites use the same grid moved to z 40 and 52.
            game.buildingSites[i] = Node("BuildingSite" + (i + 1), city, (i % 5) * 12, 0, (i / 5) * 12);
            game.buildingSites[i].tag = "Player";
            game.competitorSites[i] = Node("CompetitorSite " + (i + 1), city, (i % 5) * 12, 0, 40 + (i / 5) * 12);
        }
        game.destructionParticles = Node<ParticleSystem>("DestructionParticles", city);
        game.buildingParticles = Node<ParticleSystem>("BuildingParticles", city);
        // Neither particle system plays on awake.
        game.destructionParticles.playOnAwake = game.buildingParticles.playOnAwake = false;

        // Camera stations local to the city: aerial at (24, 30, -30) looking at (24, 0, 10), and
        // overview higher at (24, 80, -20) looking at (24, 0, 20).
        view.aerialCameraLocation = Node("AerialCamera", city, 24, 30, -30);
        view.aerialLookatLocation = Node("AerialLookAt", city, 24, 0, 10);
        view.overviewCameraLocation = Node("OverviewCamera", city, 24, 80, -20);
        view.overviewLookatLocation = Node("OverviewLookAt", city, 24, 0, 20);
        // Reuses the follow target that BuildMain gave CameraFollowSmooth. Without that component
        // on the city camera, GetComponent returns null and this line throws.
        view.freeViewLookatLocation = cityCamera.GetComponent<CameraFollowSmooth>().target.gameObject;
        // The rectangle spans x 980 to 1080, and -40 to 80 on its second axis.
        view.cameraClickRange = new Rect(CityX - 20, -40, 100, 120);

        var civilians = Node<CivilianManager>("Civilians", city);
        // Ten civilians between x 995 and 1055, 5 units past each end of the site columns at 1000
        // to 1048.
        civilians.civilianCount = 10;
        civilians.xMin = CityX - 5;
        civilians.xMax = CityX + 55;
        // A single civilian prefab: a Civilian with an Animator.
        civilians.civilianPrefabs = new[] { Engine.Asset(() => { var c = Node<Civilian>("Civilian", null); c.gameObject.AddComponent<Animator>(); return c.gameObject; }) };
    }

    static void BuildHud(CapGameManager game, ViewManager view)
    {
        var header = Node("TopHeader", null);
        header.layer = UiLayer;
        // The header row is at y 4.6, just under the top edge at 5, with status at x -5, money at
        // 0, its name at 2.5 and the saving text at 5.5.
        game.moneyIndicator = Text("MoneyIndicator", header.transform, 0, 4.6f);
        game.moneyNameIndicator = Text("MoneyNameIndicator", header.transform, 2.5f, 4.6f);
        game.statusOutput = Text("StatusOutput", header.transform, -5, 4.6f);
        game.savingIndictor = Text("SavingIndicator", header.transform, 5.5f, 4.6f, "Saving...").gameObject;
        // The saving text fades from white to clear, with EndTime 2.
        var fade = game.savingIndictor.AddComponent<Fade>();
        fade.EndTime = 2;
        fade.StartColor = Color.white;
        fade.EndColor = Color.clear;
        view.gameTopHeader = header;

        var menu = Node("Menu", null).transform;
        menu.gameObject.layer = UiLayer;
        // The menu row is at y -4.5, mostly 1.2 apart from x -6 to 6; the zoom-out and auto-hide
        // buttons stack above the last one at y -3.5 and -2.5.
        game.upgradesButton = Button("UpgradesButton", menu, -6, -4.5f);
        game.statsButton = Button("StatsButton", menu, -4.8f, -4.5f);
        game.investorsButton = Button("InvestorsButton", menu, -3.6f, -4.5f);
        game.achievementsButton = Button("AchievementsButton", menu, -2.4f, -4.5f);
        game.settingsButton = Button("SettingsButton", menu, -1.2f, -4.5f);
        game.amountButton = Button("AmountButton", menu, 0, -4.5f);
        game.forwardDayButton = Button("ForwardDayButton", menu, 1.2f, -4.5f);
        game.forwardDayButton.gameObject.AddComponent<MoveTo>();
        // The amount text is a child of the forward day button, 0.6 above it.
        game.forwardDayAmountText = Text("ForwardDayAmount", game.forwardDayButton.transform, 0, 0.6f);
        view.viewButton = Button("ViewButton", menu, 2.4f, -4.5f);
        view.rotateLeftButton = Button("RotateLeftButton", menu, 3.6f, -4.5f);
        view.rotateRightButton = Button("RotateRightButton", menu, 4.8f, -4.5f);
        view.zoomInButton = Button("ZoomInButton", menu, 6, -4.5f);
        view.zoomOutButton = Button("ZoomOutButton", menu, 6, -3.5f);
        view.autoHideOutputButton = Button("AutoHideButton", menu, 6, -2.5f);
    }

    static void BuildPanels(ViewManager view)
    {
        // A little behind the overlays that follow the world (meters, attack and repair buttons), which are taken first.
        var inGame = Node("InGameUI", null, 0, 0, 0.5f);
        inGame.layer = UiLayer;
        view.inGameUI = inGame;
        view.overviewUI = Node("OverviewUI", null);
        Text("OverviewTitle", view.overviewUI.transform, 0, 3.5f, "Overview");

        for (var i = 0; i < EnterpriseCount; i++)
        {
            // Two columns of five: i / 5 picks x -6 or -0.8, and i % 5 steps y down by 1.4 from
            // 3.5. For example, i = 6 lands at (-0.8, 2.1). Only enterpriseIndex is set; the other
            // parts are named children.
            var panel = Node<EnterpriseOutput>("Enterprise " + (i + 1), inGame.transform, -6 + (i / 5) * 5.2f, 3.5f - (i % 5) * 1.4f);
            panel.enterpriseIndex = i;
            var icon = Button("IconButton", panel.transform, 0, 0);
            Quad("NPC", icon.transform, 0, 0, 1, 1, false);
            Button("BuyButton", panel.transform, 2.6f, 0);
            Button("BigBuyButton", panel.transform, 3.8f, 0);
            Text("QuantityIndicator", panel.transform, 0, -0.5f);
            Text("CostIndicator", panel.transform, 2.6f, 0.5f);
            Text("CostNameIndicator", panel.transform, 3.8f, 0.5f);
            Text("CountdownIndicator", panel.transform, 1.3f, 0.4f);
            Text("MoneyPerFillIndicator", panel.transform, 1.3f, 0);
            Bar("FillBar", panel.transform, 1.3f, -0.4f);
        }

        // A single competitor panel on the right at (4.6, 1.5). Unlike the enterprise panels, its
        // parts are stored in fields.
        var rival = Node<CompetitorOutput>("Competitor", inGame.transform, 4.6f, 1.5f);
        rival.titleText = Text("Title", rival.transform, 0, 1);
        rival.iconButton = Button("IconButton", rival.transform, 0, 0);
        Quad("NPC", rival.iconButton.transform, 0, 0, 1, 1, false);
        rival.poachButton = Button("PoachButton", rival.transform, -0.7f, -1.2f);
        rival.hostileTakeoverButton = Button("TakeoverButton", rival.transform, 0.7f, -1.2f);
        rival.employeesIndicator = Text("EmployeesIndicator", rival.transform, 0, -0.6f);
        rival.costIndicator = Text("CostIndicator", rival.transform, 0.7f, -1.8f);
        rival.costNameIndicator = Text("CostNameIndicator", rival.transform, 1.6f, -1.8f);
        rival.countdownIndicator = Text("CountdownIndicator", rival.transform, 1.2f, 0.4f);
        rival.poachCostIndicator = Text("PoachCostIndicator", rival.transform, -0.7f, -1.8f);
        rival.fillBar = Bar("FillBar", rival.transform, 0, -2.2f);
        rival.lastCompetitorButtonMaterial = Mat("LastCompetitorButton");
        rival.lineRender = rival.gameObject.AddComponent<LineRenderer>();
        view.cityCompetitorOutput = rival;
    }

    static void BuildOverlays(CapGameManager game, ViewManager view)
    {
        // The generic overlay sits at z -2, nearer the UI camera than the in-game UI at 0.5. The
        // tab buttons and containers below are its children, and BuildBattle adds its own there.
        var overlay = Node<GenericOverlay>("GenericOverlay", null, 0, 0, -2);
        overlay.gameObject.layer = UiLayer;
        var t = overlay.transform;
        var scrollbar = Node<ScrollbarWithEvents>("ScrollBar", t, 6.2f, -0.3f);
        game.overlayScrollBar = scrollbar;
        overlay.scrollingList = Node<ScrollingList>("ScrollingList", t, 0, -0.3f);
        // The scrolling list is set to layer 0, the Default layer, while the overlay is on the UI
        // layer.
        overlay.scrollingList.gameObject.layer = 0;
        // Its box collider is 12 by 6.5, rows sit 1.4 apart, and the item list starts empty.
        overlay.scrollingList.GetComponent<BoxCollider>().size = new Vector3(12, 6.5f, 0.1f);
        overlay.scrollingList.spacing = 1.4f;
        overlay.scrollingList.scrollingItems = new System.Collections.Generic.List<GameObject>();
        overlay.scrollingList.alignedScrollbar = scrollbar;
        overlay.moneyIndicator = Text("OverlayMoney", t, 0, 4.2f);
        overlay.upButton = Button("UpButton", t, -6, 2);
        overlay.downButton = Button("DownButton", t, -6, -2);
        game.overlayCloseButton = Button("CloseButton", t, 5.8f, 4.2f);
        game.managersButton = Button("ManagersButton", t, -3, 3.5f);
        game.cashUpgradesButton = Button("CashUpgradesButton", t, -1.5f, 3.5f);
        game.investorUpgradesButton = Button("InvestorUpgradesButton", t, 0, 3.5f);
        game.storeButton = Button("StoreButton", t, 1.5f, 3.5f);
        game.genericOverlay = overlay.gameObject;

        game.statsContainer = Node("StatsContainer", t);
        Text("StatsTitle", game.statsContainer.transform, 0, 2.5f, "Stats");

        var investors = Node<InvestorsOverlay>("InvestorsContainer", t);
        investors.careerInvestors = Text("CareerInvestors", investors.transform, 0, 2.5f);
        investors.investorsSpent = Text("InvestorsSpent", investors.transform, 0, 1.8f);
        investors.activeInvestors = Text("ActiveInvestors", investors.transform, 0, 1.1f);
        investors.investorsBonus = Text("InvestorsBonus", investors.transform, 0, 0.4f);
        investors.investorsSinceReset = Text("InvestorsSinceReset", investors.transform, 0, -0.6f);
        investors.resetButton = Button("RestartButton", investors.transform, 0, -2);
        game.investorsContainer = investors.gameObject;
        // The investors and settings containers start hidden; stats, store and startup are left
        // active here.
        game.investorsContainer.SetActive(false);

        var settings = Node<Settings>("SettingsContainer", t);
        settings.importButton = Button("ImportButton", settings.transform, -3, 1);
        settings.exportButton = Button("ExportButton", settings.transform, -1.5f, 1);
        settings.instructionsText = Text("Instructions", settings.transform, 0, 2.2f, "Export saves your game to the clipboard; import loads it back.");
        settings.clearButton = Button("ClearButton", settings.transform, 0, 1);
        settings.displayToggleButton = Button("DisplayToggleButton", settings.transform, 1.5f, 1);
        settings.musicToggleButton = Button("MusicToggleButton", settings.transform, 3, 1);
        settings.displayBothMaterial = Mat("DisplayBoth");
        settings.displayCashPerFillMaterial = Mat("DisplayCashPerFill");
        settings.displayCashPerSecMaterial = Mat("DisplayCashPerSec");
        settings.version = Text("Version", settings.transform, 0, -1);
        game.settingsContainer = settings.gameObject;
        game.settingsContainer.SetActive(false);

        var store = Node<Store>("StoreContainer", t);
        // Store rows sit at y 1.5, 0, -1.5 and -3. Without an iapId the first three get
        // "store.forwardday", "store.profitmultiplier" and "store.trainingmultiplier". The rate
        // row uses "rate" and is not kept in a field.
        store.forwardDayItem = StoreItem(store.transform, "ForwardDay", 1.5f, "Forward Day", "Skip a day of earnings");
        store.profitMultiplierItem = StoreItem(store.transform, "ProfitMultiplier", 0, "Double Profits", "All profits X 2 forever");
        store.trainingMultiplierItem = StoreItem(store.transform, "TrainingMultiplier", -1.5f, "Training Boost", "One more unit per training");
        StoreItem(store.transform, "Rate", -3, "Rate Us", "Tell us what you think", "rate");
        game.storeContainer = store.gameObject;

        var startup = Node<StartupOverlay>("StartupContainer", t);
        startup.version = Text("Version", startup.transform, 0, 2);
        startup.notes = Text("Notes", startup.transform, 0, 0, "Build an empire one hot dog at a time.");
        game.startupContainer = startup.gameObject;
        game.introStoryContainer = Text("IntroStoryContainer", t, 0, 0, "You start with one hot dog stand. Rivals own the rest of town.").gameObject;
        game.exportReminder = Text("ExportReminder", t, 0, 0, "Remember to export your game from the settings every hour!").gameObject;
        game.justResetOverlay = Text("JustResetOverlay", t, 0, 0, "Your investors are ready: time to build again!").gameObject;
        game.lastCompetitorDefeatedOverlay = Text("AllCompetitorsDefeated", t, 0, 0, "You own the whole town!").gameObject;
        game.justResetOverlay.SetActive(false);
        game.lastCompetitorDefeatedOverlay.SetActive(false);
        // The loading overlay has no parent, so it is not a child of the generic overlay.
        game.loadingOverlay = Text("LoadingOverlay", null, 0, 0, "Loading...").gameObject;

        // Full-screen overlays sit in front of the generic overlay at -2: the time-offline one at
        // z -4 and the confirmation at -5.
        var offline = Node("TimeOfflineOverlay", null, 0, 0, -4);
        offline.layer = UiLayer;
        Text("Title", offline.transform, 0, 2);
        Text("Message", offline.transform, 0, 0.5f);
        Button("CloseButton", offline.transform, 0, -2);
        offline.SetActive(false);
        game.timeOfflineOverlay = offline;

        var confirmation = Node<ConfirmationOverlay>("ConfirmationOverlay", null, 0, 0, -5);
        confirmation.gameObject.layer = UiLayer;
        Text("Title", confirmation.transform, 0, 2);
        Text("Body", confirmation.transform, 0, 0.5f);
        confirmation.confirmButton = Button("ConfirmButton", confirmation.transform, -1.5f, -2);
        confirmation.cancelButton = Button("CancelButton", confirmation.transform, 1.5f, -2);
        confirmation.gameObject.SetActive(false);
        view.fullscreenConfirmationOverlay = confirmation;

        // The indicator starts at its offscreen top position (0, 8, -3). The view manager gets the
        // onscreen and offscreen points for the top and the lower left.
        var indicator = Node<MoveTo>("AchievementIndicator", null, 0, 8, -3);
        Text("Title", indicator.transform, 0, 0.3f);
        Text("Description", indicator.transform, 0, -0.3f);
        Quad("Icon", indicator.transform, -3, 0, 1, 1, false);
        view.achievementIndicator = indicator.gameObject;
        view.achievementOffscreenTop = new Vector3(0, 8, -3);
        view.achievementOnscreenTop = new Vector3(0, 3.8f, -3);
        view.achievementOffscreenLowerLeft = new Vector3(-4, -8, -3);
        view.achievementOnscreenLowerLeft = new Vector3(-4, -3.5f, -3);
    }

    /// <summary>
    /// Builds one store row. The IAP id defaults to "store." plus the lower-case name, so
    /// "ForwardDay" gives "store.forwardday", and an explicit iapId replaces it. Every item gets
    /// the same cost string.
    /// </summary>
    static PurchaseItem StoreItem(Transform store, string name, float y, string title, string description, string iapId = null)
    {
        var item = Node<PurchaseItem>(name, store, 0, y);
        item.iapId = iapId ?? "store." + name.ToLowerInvariant();
        item.title = title;
        item.description = description;
        item.cost = "$0.99";
        item.nameIndicator = Text("NameIndicator", item.transform, -3, 0.3f);
        item.descriptionIndicator = Text("DescriptionIndicator", item.transform, -3, -0.2f);
        item.costIndicator = Text("CostIndicator", item.transform, 2.5f, 0);
        item.kredsIcon = Quad("KredsIcon", item.transform, 1.5f, 0, 0.4f, 0.4f, false);
        item.buyButton = Button("BuyButton", item.transform, 4, 0);
        return item;
    }

    /// <summary>
    /// Builds the row layout used by the upgrade template and BattleUpgradeItem: icon at x -5, name
    /// and description at -2, currency icon at 1.5, cost at 2.5 and buy button at 4.5, all on the
    /// UI layer.
    /// </summary>
    static T UpgradeItem<T>(string name) where T : Upgrade, new()
    {
        var upgrade = Node<T>(name, null);
        upgrade.gameObject.layer = UiLayer;
        upgrade.icon = Quad("IconButton", upgrade.transform, -5, 0, 1, 1, false);
        upgrade.nameIndicator = Text("NameIndicator", upgrade.transform, -2, 0.3f);
        upgrade.descriptionIndicator = Text("DescriptionIndicator", upgrade.transform, -2, -0.2f);
        upgrade.costIndicator = Text("CostIndicator", upgrade.transform, 2.5f, 0);
        upgrade.currencyIcon = Quad("CurrencyIcon", upgrade.transform, 1.5f, 0, 0.4f, 0.4f, false);
        upgrade.buyButton = Button("BuyButton", upgrade.transform, 4.5f, 0);
        return upgrade;
    }

    /// <summary>The list item templates, prefab assets with the children and fields their Load and Start use.</summary>
    static void BuildTemplates(CapGameManager game)
    {
        game.upgradeTemplate = Engine.Asset(() => UpgradeItem<CapGameUpgrade>("Upgrade").gameObject);
        game.managerTemplate = Engine.Asset(() =>
        {
            // The manager row copies the UpgradeItem layout, but only its icon is stored in a
            // field; the other parts are named children.
            var manager = Node<BusinessManager>("Manager", null);
            manager.gameObject.layer = UiLayer;
            manager.icon = Quad("IconButton", manager.transform, -5, 0, 1, 1, false);
            Text("NameIndicator", manager.transform, -2, 0.3f);
            Text("DescriptionIndicator", manager.transform, -2, -0.2f);
            Text("CostIndicator", manager.transform, 2.5f, 0);
            Button("BuyButton", manager.transform, 4.5f, 0);
            return manager.gameObject;
        });
        game.achievementTemplate = Engine.Asset(() =>
        {
            var achievement = Node<Achievement>("Achievement", null);
            achievement.gameObject.layer = UiLayer;
            achievement.icon = Quad("IconButton", achievement.transform, -5, 0, 1, 1, false);
            // The EARNED check mark sits where a buy button would be and starts hidden.
            achievement.checkMark = Text("CheckMark", achievement.transform, 4.5f, 0, "EARNED").gameObject;
            achievement.checkMark.SetActive(false);
            Text("NameIndicator", achievement.transform, -2, 0.3f);
            Text("DescriptionIndicator", achievement.transform, -2, -0.2f);
            achievement.amountIndicator = Text("AmountIndicator", achievement.transform, 2.5f, 0);
            return achievement.gameObject;
        });
    }
}
