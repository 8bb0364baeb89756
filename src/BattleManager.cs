/*
 * Runs the battle between the player and the enemy: it gathers both sides' towers and spawn areas,
 * spawns soldiers from training queues into per-slot buttons, and decides each frame whether the
 * fight ends in victory, defeat, a draw or a withdrawal. A battle starts through AssembleForBattle
 * or StartBattle, which set isBattleUnderway and build the buttons; Update then polls input,
 * spawns units, runs the 60-second withdraw deadlines and checks the end states, and EndBattle
 * removes the buttons again. The soldier button arrays double as the roster of live soldiers, so
 * the counts, soldier lists and kill bookkeeping all read and prune them. Queues, bases, sites and
 * purchased upgrades are saved as newline-separated text through Serialize and Deserialize, which
 * are hooked to the SerializedObject events in Awake. Training costs, auto-train and auto-deploy
 * settings, the upgrade overlay and in-app purchase callbacks are handled here as well.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Unibill;
using Random = UnityEngine.Random;

/// <summary>
/// Scene component that Awake publishes as the static instance; the other classes reach the battle
/// through that reference.
/// </summary>
public class BattleManager : MonoBehaviour {
    public bool showDebug;

    /// <summary>
    /// Header line that Serialize writes before the base data and Deserialize compares against to
    /// tell whether a bases block is present.
    /// </summary>
    private const string BasesHeader = "BASES";

	/// <summary>
	/// Starting number of ground soldier slots per side; groundUnitsPerTeam adds
	/// groundUnitsPerTeamModifier to it.
	/// </summary>
	[SerializeField]
	private int startingGroundUnitsPerTeam = 10;
	/// <summary>
	/// Hard cap on ground slots. Both ground button arrays are allocated at this length,
	/// AddGroundUnitButton refuses to go past it, and GetAutoDeployAvailableAmount uses it as the
	/// total auto-deploy budget.
	/// </summary>
	private int maxGroundUnitsPerTeam = 20;

    /// <summary>
    /// Extra ground slots gained through AddGroundUnitButton; Awake and ResetUpgrades set it back
    /// to 0.
    /// </summary>
    private int groundUnitsPerTeamModifier;

    /// <summary>
    /// Count of landscape text assets; LoadLandscape and Update take the landscape index modulo
    /// this value, so it has to be at least 1 or the integer modulo throws.
    /// </summary>
    [SerializeField]
    private int numberOfLandscapes = 1;

    public ButtonIn3D withdrawButton;
    public TextMesh battleStateIndicator;
    public ActiveSoldierButton activeSoldierButtonPrefab;
    /// <summary>
    /// Horizontal spacing between neighbouring soldier buttons in world units; slot 4 sits 4 × 0.66
    /// = 2.64 units from slot 0.
    /// </summary>
    private const float SoldierButtonOffset = .66f;
    /// <summary>
    /// Queue buttons are placed 1.1 units apart and shifted 1.5 units down; Update also reuses the
    /// 1.1 value as the height of the attack target indicator above the target's meter.
    /// </summary>
    private const float queueButtonOffsetX = 1.1f;
    private const float queueButtonOffsetY = -1.5f;

    /// <summary>
    /// Per-side stat multipliers, each array holding ten entries indexed by soldier index. Awake
    /// fills every entry with 1, meaning no change, and GetSoldierCost multiplies by
    /// soldierCostModifierArray[index].
    /// </summary>
    public static Soldier.Modifiers playerModifiers;
    public static Soldier.Modifiers enemyModifiers;

	public bool hasEnemyRetakenSettlement;

	public GameObject victorySign;
	public GameObject defeatSign;
	public GameObject drawSign;
	public GameObject underAttackSign;
	public GameObject attackTargetIndicator;

	/// <summary>
	/// Controls whether enemy soldier buttons are visible when they are created and when
	/// ShowAllBattleButtons runs; HideAllBattleButtons hides them regardless.
	/// </summary>
	public bool showEnemyButtons;

    /// <summary>
    /// Set once a landscape has been instantiated, or once loading landscape 0 has failed, so
    /// Update stops calling LoadLandscape.
    /// </summary>
    private bool hasLoadedLandspace;

    /// <summary>
    /// Ensures only one of the victory, defeat or draw signs slides in per battle; StartBattle
    /// clears it.
    /// </summary>
    private bool hasShownEndSign;

    public ButtonIn3D battleUnitsButton;
    public GameObject battleUnitsOverlay;

    /// <summary>
    /// Parent object for every spawned soldier. SpawnSoldier and SpawnPendingSoldier create it on
    /// first use, and PlaceSoldierInSpawnArea relies on it already existing.
    /// </summary>
    private static GameObject battleObjectContainer;

    /// <summary>
    /// Tower sets for the current battle, assigned by StartBattle and read by enemyTowerList and
    /// playerTowerList.
    /// </summary>
    private BattleTower[] playerTowers;
    private BattleTower[] enemyTowers;

    /// <summary>
    /// Filled in Start with every scene BattleTowerSite whose type is Waypoint.
    /// </summary>
    public BattleTowerSite[] waypoints;

    private Camera uiCamera;

    private EnemyAttackTimer attackTimer;

    private TerritoryMarker territoryMarker;

    private GameObject soldierUpgradesContainer;
    public GameObject soldierUpgradeTemplate;

    public ButtonIn3D soldierUpgradesButton;
    /// <summary>
    /// Starts far in the past so wasEnemyAttackedRecently is false until this public field is
    /// written; nothing in this class writes it.
    /// </summary>
    public float lastTimeEnemyWasAttacked = -999999;

    private GameObject buildingUpgradesContainer;
    public GameObject buildingUpgradeTemplate;

    public ButtonIn3D buildingUpgradesButton;
	public PurchaseItem iapUpgradePrefab;
    /// <summary>
    /// Product ids copied onto each upgrade's PurchaseItem in InitializeUpgrades and matched by
    /// substring in DoItemPurchase.
    /// </summary>
    public string soldierIapID = "com.altanix.kingofbattle.soldierupgrade";
    public string buildingIapID = "com.altanix.kingofbattle.buildingupgrade";

    public static BattleManager instance { get; private set; }

    /// <summary>
    /// Training queues for each side, rebuilt by Deserialize and AssignEnemyQueues; the index of a
    /// player queue is the soldier index used by the cost, unlock and auto-deploy helpers.
    /// </summary>
    public BattleQueue[] playerQueues { get; private set; }
    public BattleQueue[] enemyQueues { get; private set; }

    /// <summary>
    /// Spawn areas of the current battle, split by SpawnArea.Type in StartBattle. Areas of any
    /// other type are not collected.
    /// </summary>
    public List<SpawnArea> playerGroundSpawns { get; private set; }
    public List<SpawnArea> playerArcherSpawns { get; private set; }
    public List<SpawnArea> playerWizardSpawns { get; private set; }

    public List<SpawnArea> enemyGroundSpawns { get; private set; }
    public List<SpawnArea> enemyArcherSpawns { get; private set; }
    public List<SpawnArea> enemyWizardSpawns { get; private set; }

    /// <summary>
    /// Number of usable ground slots, for example 10 starting slots plus a modifier of 2 gives 12.
    /// Only the first groundUnitsPerTeam entries of the ground button arrays are ever created or
    /// read.
    /// </summary>
    public int groundUnitsPerTeam { get { return startingGroundUnitsPerTeam + groundUnitsPerTeamModifier; } }

    /// <summary>
    /// Each button slot holds at most one soldier in targetSoldier, and a non-null targetSoldier
    /// marks a live or pending soldier. Ground arrays have length maxGroundUnitsPerTeam, with
    /// entries past groundUnitsPerTeam left null; tower arrays are sized to the archer plus wizard
    /// spawn counts at the moment they are created.
    /// </summary>
    public ActiveSoldierButton[] playerGroundUnitButtons { get; private set; }
    public ActiveSoldierButton[] playerTowerUnitButtons { get; private set; }
    public ActiveSoldierButton[] enemyGroundUnitButtons { get; private set; }
    public ActiveSoldierButton[] enemyTowerUnitButtons { get; private set; }

    public bool isBattleUnderway { get; private set; }
    public BattleViewManager battleViewManager { get; private set; }

	public bool isEnemyAttacking { get; private set; }

	/// <summary>
	/// Structure the player is trying to take. It is null during an enemy attack, after
	/// DoPlayerTookTarget and after a player withdraw, and hasPlayerWon treats its deactivation as
	/// victory.
	/// </summary>
	public DamageableObject playerTarget { get; private set; }
    /// <summary>
    /// True only while the target exists, is active and enabled, and has not died.
    /// </summary>
    public bool isPlayerTargetValid { get { return playerTarget && playerTarget.isActiveAndEnabled && !playerTarget.isDead; } }

    public bool arePlayersInEnemyTerritory { get; private set; }

    public List<ButtonIn3D> soldierUpgradeSelectButtons { get; private set; }

    /// <summary>
    /// Ten-second window after the enemy was last hit; with lastTimeEnemyWasAttacked at 50, this
    /// stays true until Time.time passes 60.
    /// </summary>
    private bool wasEnemyAttackedRecently { get { return Time.time <= lastTimeEnemyWasAttacked + 10f; } }

    /// <summary>
    /// Soldiers created inactive by SpawnPendingSoldier that still wait for their spawn area to
    /// accept them; SpawnPlayers retries placing them every frame.
    /// </summary>
    private List<PendingSpawn> pendingSpawns = new List<PendingSpawn>();

    /// <summary>
    /// Pairs a not yet placed soldier with the area it has to appear in.
    /// </summary>
    public class PendingSpawn {
        public Soldier soldierToSpawn;
        public SpawnArea areaToSpawn;
    }

    /// <summary>
    /// Auto-train ceiling of 10 per active barracks, recomputed by UpdateAutoTraining each frame;
    /// it stays 0 until that method has run with barracks present.
    /// </summary>
    private int maxTrainAmount;

    public static MaterialSwitcher materialSwitcher = null;

	/// <summary>
	/// A value of -1 or below means no deadline. A positive value is the Time.time after which
	/// Update immediately withdraws every soldier and ends the battle.
	/// </summary>
	private float forcePlayerWithdrawTime = -1;

    private float forceEnemyWithdrawTime = -1;

    /// <summary>
    /// Counts queues rather than soldiers: a queue counts when its prefab is a HandToHand soldier
    /// and its totalAmount is positive, so two melee queues holding 3 and 0 units give 1. Returns 0
    /// while the enemy queues are unassigned.
    /// </summary>
    public int enemyGroundUnitsInQueues
    {
        get
        {
            if (enemyQueues == null) return 0;

            int result = 0;
            
            for (int i = 0; i < enemyQueues.Length; i++)
            {
                if (enemyQueues[i].prefab.GetComponent<Soldier>().type == Soldier.Type.HandToHand && enemyQueues[i].totalAmount > 0)
                {
                    result++;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Number of enemy queues with at least one unit, whatever the soldier type; 0 while the enemy
    /// queues are unassigned.
    /// </summary>
    public int enemyUnitsInQueues
    {
        get
        {
            if (enemyQueues == null) return 0;

            int result = 0;

            for (int i = 0; i < enemyQueues.Length; i++)
            {
                if (enemyQueues[i].totalAmount > 0)
                {
                    result++;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Publishes the singleton, subscribes to the save system and resets both sides' modifiers to
    /// identity before any battle or cost calculation reads them.
    /// </summary>
    void Awake() {
        instance = this;
        materialSwitcher = FindObjectOfType<MaterialSwitcher>();
        PurchaseableUpgrade.Reset();

        groundUnitsPerTeamModifier = 0;
        territoryMarker = FindObjectOfType<TerritoryMarker>();

        // initialize this to true in case we're in the middle of a battle when the player returns to the game
        arePlayersInEnemyTerritory = true;

        // Clears the status text so nothing stale shows before the first battle frame.
        battleStateIndicator.text = string.Empty;

        attackTimer = GetComponent<EnemyAttackTimer>();

        // The save system pulls the text built by Serialize through HandleSerializeEvent and
        // pushes loaded text into Deserialize through HandleDeserializeEvent.
        SerializedObject serializedObject = GetComponent<SerializedObject>();
        serializedObject.SerializeEvent += HandleSerializeEvent;
        serializedObject.DeserializeEvent += HandleDeserializeEvent;

        // Ten slots per multiplier array, one per soldier index; a value of 1 leaves attack,
        // health, training time and cost unchanged.
        playerModifiers = new Soldier.Modifiers();
        playerModifiers.attackDamageModifierArray = new double[10];
        playerModifiers.healthPointsModifierArray = new double[10];
        playerModifiers.trainingTimeModifierArray = new double[10];
        playerModifiers.soldierCostModifierArray = new double[10];
        for (int i = 0; i < 10; i++) {
            playerModifiers.attackDamageModifierArray[i] = 1;
            playerModifiers.healthPointsModifierArray[i] = 1;
            playerModifiers.trainingTimeModifierArray[i] = 1;
            playerModifiers.soldierCostModifierArray[i] = 1;
        }

        enemyModifiers = new Soldier.Modifiers();
        enemyModifiers.attackDamageModifierArray = new double[10];
        enemyModifiers.healthPointsModifierArray = new double[10];
        enemyModifiers.trainingTimeModifierArray = new double[10];
        enemyModifiers.soldierCostModifierArray = new double[10];
        for (int i = 0; i < 10; i++)
        {
            enemyModifiers.attackDamageModifierArray[i] = 1;
            enemyModifiers.healthPointsModifierArray[i] = 1;
            enemyModifiers.trainingTimeModifierArray[i] = 1;
            enemyModifiers.soldierCostModifierArray[i] = 1;
        }
    }

    /// <summary>
    /// Stores the current snapshot on the SerializedObject component so the save system can read
    /// it.
    /// </summary>
    void HandleSerializeEvent(object sender) {
        GetComponent<SerializedObject>().serializedData = Serialize();
    }

    /// <summary>
    /// Loads the given text with sites and upgrades included.
    /// </summary>
    void HandleDeserializeEvent(object sender, string data) {
        Deserialize(data);
    }

    /// <summary>
    /// Unsubscribes from the same purchase source Start picked, tested with the same condition so
    /// that the subscribe and unsubscribe calls pair up.
    /// </summary>
    void OnDestroy() {
        if (Application.isWebPlayer || Application.platform == RuntimePlatform.WebGLPlayer || (Kongregate.instance != null && Kongregate.instance.spoofMode)) {
            Kongregate.instance.PurchasedEvent -= OnKongPurchase;
        } else {
            Unibiller.onPurchaseCompleteEvent -= OnUnibillPurchased;
        }
    }

    // Use this for initialization
    void Start () {
		// Web builds, and Kongregate spoof mode, receive purchases through the Kongregate event;
		// every other platform uses the Unibill event. Both handlers end in DoItemPurchase.
		if (Application.isWebPlayer || Application.platform == RuntimePlatform.WebGLPlayer || (Kongregate.instance != null && Kongregate.instance.spoofMode)) {
            Kongregate.instance.PurchasedEvent += OnKongPurchase;
        } else {
            Unibiller.onPurchaseCompleteEvent += OnUnibillPurchased;
        }
        
        isBattleUnderway = false;

        battleViewManager = FindObjectOfType<BattleViewManager>();

        // An object named UICamera has to exist in the scene; every button created later takes
        // this camera as its input camera.
        uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        Camera.main.transparencySortMode = TransparencySortMode.Perspective;
        uiCamera.transparencySortMode = TransparencySortMode.Orthographic;
        // Collects waypoint sites once at startup, so sites added later are not in the waypoints
        // array.
        BattleTowerSite[] sites = FindObjectsOfType<BattleTowerSite>();
        List<BattleTowerSite> waypointSites = new List<BattleTowerSite>();
        foreach (BattleTowerSite s in sites) {
            if (s.type == BattleTower.Type.Waypoint)
                waypointSites.Add(s);
        }
        waypoints = waypointSites.ToArray();
    }

    /// <summary>
    /// Returns the colour parsed from the second whitespace-separated token of the line, so for a
    /// line of the form "label value" only "value" is parsed. A line with fewer than two tokens
    /// throws an index exception.
    /// </summary>
    private void ParseColorLine(string dataLine, out Color color) {
        string[] lineParts = dataLine.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        color = AltaNix.Utilities.ParseColor(lineParts[1]);
    }

    /// <summary>
    /// Applies a landscape described by a text asset of ten lines in fixed order: top, centre and
    /// bottom gradient colours, directional light colour, ambient colour, fog colour, fog start,
    /// fog end, cloud sphere flag and the prefab name under Landscapes. After the lighting is set
    /// it instantiates the prefab.
    /// </summary>
    private void LoadLandscape(int landscapeIndex) {
        // Wraps the index, so index 5 with 3 landscapes loads Landscape2.
        landscapeIndex = landscapeIndex % numberOfLandscapes;

        // Loads at most one landscape; later calls do nothing once the flag is set.
        if (!hasLoadedLandspace) {
            string path = "Landscapes/Landscape" + landscapeIndex;
            TextAsset data = Resources.Load(path) as TextAsset;

            // A missing asset falls back to landscape 0. If landscape 0 is missing too, the flag
            // is still set so Update stops retrying, and the scene keeps no landscape.
            if (data == null) {
                Debug.LogError("LoadLandscape: unable to load landscape DATA" + landscapeIndex + " with filename: " + path);

                if (landscapeIndex != 0) {
                    Debug.LogError("LoadLandscape: attempting to load default landscape DATA 0...");
                    LoadLandscape(0);
                } else {
                    hasLoadedLandspace = true;
                }
                
                return;
            }

            // Blank lines are dropped, so they do not shift the fixed line positions that follow.
            string[] lines = data.text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            int index = 0;

            // top color
            Color color1 = Color.white;
            ParseColorLine(lines[index++], out color1);

            // center color
            Color color2 = Color.white;
            ParseColorLine(lines[index++], out color2);
            
            // bottom color
            Color color3 = Color.white;
            ParseColorLine(lines[index++], out color3);

            GradientBackground.UpdateColors(color1, color2, color3);

            // directional light color
            Color directionalLightColor = Color.white;
            ParseColorLine(lines[index++], out directionalLightColor);
            battleViewManager.directionalLight.color = directionalLightColor;
            
            // ambient light color
            Color ambientLightColor = Color.white;
            ParseColorLine(lines[index++], out ambientLightColor);
            RenderSettings.ambientLight = ambientLightColor;
            
            // fog color
            Color fogColor = Color.white;
            ParseColorLine(lines[index++], out fogColor);
            RenderSettings.fogColor = fogColor;

            // float.Parse and bool.Parse throw on malformed text, which aborts the rest of the
            // load.
            RenderSettings.fogStartDistance = float.Parse(lines[index++]);

            RenderSettings.fogEndDistance = float.Parse(lines[index++]);
            
            // Requires an object named CloudSphere in the scene.
            GameObject cloudSphere = GameObject.Find("CloudSphere");
            cloudSphere.SetActive(bool.Parse(lines[index++]));

            path = "Landscapes/" + lines[index++];
            GameObject prefab = Resources.Load(path) as GameObject;

            // When the prefab is missing the flag stays false, so Update calls LoadLandscape again
            // on the next frame and reapplies the colours.
            if (prefab == null) {
                Debug.LogError("LoadLandscape: unable to load landscape " + landscapeIndex + " with filename: " + path);
                return;
            }

            Instantiate(prefab);
            
            hasLoadedLandspace = true;
        }
    }

    /// <summary>
    /// Collects each side's towers from its settlement children, adds the chosen target to the
    /// enemy side, adds every live player-occupied site anywhere in the scene, and adds
    /// non-settlement towers found at both settlements' base sites. Contains checks prevent
    /// duplicates, then StartBattle runs with no test string.
    /// </summary>
    public void AssembleForBattle(Settlement playerSettlement, Settlement enemySettlement, BattleTower playerTarget, bool isEnemyAttack = false) {
        List<BattleTower> playerTowerList = new List<BattleTower>();
        List<BattleTower> enemyTowerList = new List<BattleTower>();

        BattleTower[] playerTowers = AltaNix.Utilities.FindChildrenOfType<BattleTower>(playerSettlement.gameObject);
        playerTowerList.AddRange(playerTowers);

        BattleTower[] enemyTowers = AltaNix.Utilities.FindChildrenOfType<BattleTower>(enemySettlement.gameObject);
        enemyTowerList.AddRange(enemyTowers);

        // The target joins the enemy side even when it is not a child of the enemy settlement.
        if (playerTarget && !enemyTowerList.Contains(playerTarget)) {
            enemyTowerList.Add(playerTarget);
        }

        // Covers player towers outside the settlement hierarchy; dead occupants and enemy
        // occupants are skipped here.
        foreach (BattleTowerSite site in BattleTowerSite.sites)
        {
            // only show towers we own - enemy target will appear regardless because unpopulated enemy towers should not show up unless enemy attacks
            if (site.isOccupied && !site.occupant.isDead && site.occupant.isPlayer && !playerTowerList.Contains(site.occupant))
            {
                playerTowerList.Add(site.occupant);
            }
        }

        // we need to specifically search the base for site occupation since base towers are deactivated if you don't own them
        if (playerSettlement.GetComponent<BattleTower>().isInBase)
        {
            // Only the first child of each base site is checked for a tower, and settlement towers
            // are excluded because the settlement is already in the list.
            GameObject playerSettlementBaseParent = playerSettlement.GetComponent<BattleTower>().baseObject;
            for (int i = 0; i < playerSettlementBaseParent.transform.childCount; i++)
            {
                BattleTowerSite site = playerSettlementBaseParent.transform.GetChild(i).GetComponent<BattleTowerSite>();
                if (site != null && site.transform.childCount > 0)
                {
                    BattleTower battleTower = site.transform.GetChild(0).GetComponent<BattleTower>();
                    if (battleTower != null && !playerTowerList.Contains(battleTower) && !battleTower.isSettlement)
                    {
                        playerTowerList.Add(battleTower);
                    }
                }
            }
        }
        if (enemySettlement.GetComponent<BattleTower>().isInBase)
        {
            // Same scan for the enemy base, so inactive enemy base towers also join the enemy
            // side.
            GameObject enemySettlementBaseParent = enemySettlement.GetComponent<BattleTower>().baseObject;
            for (int i = 0; i < enemySettlementBaseParent.transform.childCount; i++)
            {
                BattleTowerSite site = enemySettlementBaseParent.transform.GetChild(i).GetComponent<BattleTowerSite>();
                if (site != null && site.transform.childCount > 0)
                {
                    BattleTower battleTower = site.transform.GetChild(0).GetComponent<BattleTower>();
                    if (battleTower != null && !enemyTowerList.Contains(battleTower) && !battleTower.isSettlement)
                    {
                        enemyTowerList.Add(battleTower);
                    }
                }
            }
        }

        StartBattle(string.Empty, playerTowerList.ToArray(), enemyTowerList.ToArray(), playerTarget, isEnemyAttack);
    }

	/// <summary>
	/// Resets withdraw flags, deadlines and kill counters, places the signs, optionally loads a
	/// test battle string, rebuilds the spawn lists, creates the buttons and sets isBattleUnderway
	/// last. The spawn lists have to be filled before CreateActiveSoldierDocks because the tower
	/// button arrays take their length from them.
	/// </summary>
	public void StartBattle(string testBattleString, BattleTower[] playerTowerArray, BattleTower[] enemyTowerArray, BattleTower playerTarget, bool enemyAttack = false) {
		hasPlayerWithdrawn = false;
		hasEnemyWithdrawn = false;
        hasShownEndSign = false;
        forcePlayerWithdrawTime = -1f;
        forceEnemyWithdrawTime = -1f;

        // During an enemy attack there is no player target, so the attack indicator stays hidden
        // and hasPlayerWon relies on its other checks.
        if (enemyAttack) {
            this.playerTarget = null;
        } else {
            this.playerTarget = playerTarget;
        }
		hasShownEndSign = false;

		// isEnemyAttacking is only set here, never cleared; DoEnemyTookSettlement, the debug F key
		// and Update's end checks clear it.
		if (enemyAttack) {
			isEnemyAttacking = true;
		}

		// Returns every sign to its start position before they are hidden, so a later MoveIn
		// slides in from the start again.
		victorySign.GetComponent<MoveTo>().MoveBackToStart();
		defeatSign.GetComponent<MoveTo>().MoveBackToStart();
		drawSign.GetComponent<MoveTo>().MoveBackToStart();
		underAttackSign.GetComponent<MoveTo>().MoveBackToStart();
		
		battleViewManager.SetBattleView(false, false);

		// A non-empty test string replaces the queues through Deserialize, with sites and upgrades
		// left untouched.
		if (testBattleString != string.Empty) {
			Deserialize(testBattleString, false);
		}
		
		victorySign.SetActive(false);
		defeatSign.SetActive(false);
		drawSign.SetActive(false);

		// Only the under attack sign is shown at the start, sliding in through MoveIn(4).
		if (isEnemyAttacking) {
			underAttackSign.SetActive(true);
			underAttackSign.GetComponent<MoveTo>().MoveIn(4);
		} else {
			underAttackSign.SetActive(false);
		}

        playerTowers = playerTowerArray;
        enemyTowers = enemyTowerArray;

        playerGroundSpawns = new List<SpawnArea>();
        enemyGroundSpawns = new List<SpawnArea>();
        playerArcherSpawns = new List<SpawnArea>();
        enemyArcherSpawns = new List<SpawnArea>();
        playerWizardSpawns = new List<SpawnArea>();
        enemyWizardSpawns = new List<SpawnArea>();

        // Areas are split by type; an area whose type is not Ground, Archer or Wizard is not
        // collected.
        foreach (BattleTower tower in playerTowerArray) {
            foreach (SpawnArea spawn in tower.spawnAreas) {
                if (spawn.type == SpawnArea.Type.Ground) {
                    playerGroundSpawns.Add(spawn);
                } else if (spawn.type == SpawnArea.Type.Archer) {
                    playerArcherSpawns.Add(spawn);
                } else if (spawn.type == SpawnArea.Type.Wizard) {
                    playerWizardSpawns.Add(spawn);
                }
            }
        }

        foreach (BattleTower tower in enemyTowerArray) {
            foreach (SpawnArea spawn in tower.spawnAreas) {
                if (spawn.type == SpawnArea.Type.Ground) {
                    enemyGroundSpawns.Add(spawn);
                } else if (spawn.type == SpawnArea.Type.Archer) {
                    enemyArcherSpawns.Add(spawn);
                } else if (spawn.type == SpawnArea.Type.Wizard) {
                    enemyWizardSpawns.Add(spawn);
                }
            }
        }

        // Queue buttons are only made where missing; soldier buttons are only made for arrays that
        // are null, so arrays kept from a battle that did not pass through EndBattle are reused.
        CreateBattleQueueButtons();
        CreateActiveSoldierDocks();

        // cancel withdraw flags passed along from last battle
        for (int i = 0; i < groundUnitsPerTeam; i++) {
            // Needs the ground buttons created just above; every slot up to groundUnitsPerTeam is
            // read.
            if (playerGroundUnitButtons[i].targetSoldier && playerGroundUnitButtons[i].targetSoldier.isWithdrawing) {
                playerGroundUnitButtons[i].targetSoldier.CancelWithdraw();
            }
        }

		// hasPlayerWon, hasEnemyWon and the enemy give-up branch of Update read these counters, so
		// they start each battle at zero.
		towersDestroyedByEnemy = 0;
		settlementsDestroyedByEnemy = 0;
		soldiersDestroyedByEnemy = 0;

		towersDestroyedByPlayer = 0;
		soldiersDestroyedByPlayer = 0;

		// Set last, so the Update battle branch only runs once the spawn lists and buttons exist.
		isBattleUnderway = true;
    }

    /// <summary>
    /// Creates a player ground slot at the prefab position moved right by index × 0.66, so index 4
    /// sits 2.64 units right.
    /// </summary>
    private void CreatePlayerGroundUnitButton(int index) {
        GameObject soldierButtonObject = (GameObject)Instantiate(activeSoldierButtonPrefab.gameObject);
        playerGroundUnitButtons[index] = soldierButtonObject.GetComponent<ActiveSoldierButton>();
        playerGroundUnitButtons[index].button.inputCamera = uiCamera;
        playerGroundUnitButtons[index].transform.position += new Vector3(index * SoldierButtonOffset, 0, 0);
    }

    /// <summary>
    /// Mirrors a player slot onto the enemy side: x is negated, then the slot moves left by i ×
    /// 0.66, so enemy slot 0 faces player slot 0 across the centre.
    /// </summary>
    private void CreateEnemyGroundUnitButton(int i) {
        GameObject soldierButtonObject = (GameObject)Instantiate(activeSoldierButtonPrefab.gameObject);
        enemyGroundUnitButtons[i] = soldierButtonObject.GetComponent<ActiveSoldierButton>();
        enemyGroundUnitButtons[i].button.inputCamera = uiCamera;
        Vector3 newPosition = enemyGroundUnitButtons[i].transform.position;
        newPosition.x = -newPosition.x;
        newPosition -= new Vector3(i * SoldierButtonOffset, 0, 0);
        enemyGroundUnitButtons[i].transform.position = newPosition;
        enemyGroundUnitButtons[i].gameObject.SetActive(showEnemyButtons);
    }

    /// <summary>
    /// Adds one ground slot per side, rolling back when the new total would exceed the cap; with 10
    /// starting slots and a cap of 20, the eleventh call would make 21 and is undone. During a
    /// battle only the new last slot is built for each side; otherwise the next
    /// CreateActiveSoldierDocks builds all slots from the larger count.
    /// </summary>
    public void AddGroundUnitButton() {
        groundUnitsPerTeamModifier++;
        if (groundUnitsPerTeam > maxGroundUnitsPerTeam) {
            Debug.LogError("AddGroundUnitButton - max exceeded! " + groundUnitsPerTeam + " - " + maxGroundUnitsPerTeam);
            groundUnitsPerTeamModifier--;
            return;
        }
        if (isBattleUnderway) {
            CreatePlayerGroundUnitButton(groundUnitsPerTeam - 1);
            CreateEnemyGroundUnitButton(groundUnitsPerTeam - 1);
        }
    }

    /// <summary>
    /// Creates each button array only while it is null. Existing player ground slots are kept and
    /// their soldiers' withdraws cancelled, and tower arrays keep the length they had at creation
    /// until RemoveActiveSoldierDocks clears them.
    /// </summary>
    private void CreateActiveSoldierDocks() {
        if (playerGroundUnitButtons == null) {
            playerGroundUnitButtons = new ActiveSoldierButton[maxGroundUnitsPerTeam];
            for (int i = 0; i < groundUnitsPerTeam; i++) {
                CreatePlayerGroundUnitButton(i);
            }
        } else {
            for (int i = 0; i < groundUnitsPerTeam; i++) {
                if (playerGroundUnitButtons[i].targetSoldier) {
                    playerGroundUnitButtons[i].targetSoldier.CancelWithdraw();
                }
            }
        }

        // One tower slot per archer or wizard area, placed 1.2 units above the ground row.
        if (playerTowerUnitButtons == null) {
            playerTowerUnitButtons = new ActiveSoldierButton[playerArcherSpawns.Count + playerWizardSpawns.Count];
            for (int i = 0; i < playerTowerUnitButtons.Length; i++) {
                GameObject soldierButtonObject = (GameObject)Instantiate(activeSoldierButtonPrefab.gameObject);
                playerTowerUnitButtons[i] = soldierButtonObject.GetComponent<ActiveSoldierButton>();
                playerTowerUnitButtons[i].button.inputCamera = uiCamera;
                playerTowerUnitButtons[i].transform.position += new Vector3(i * SoldierButtonOffset, 1.2f, 0);
            }
        }

        // Enemy ground slots follow the same rule as the player's: the array has cap length, but
        // only groundUnitsPerTeam entries are created.
        if (enemyGroundUnitButtons == null) {
            enemyGroundUnitButtons = new ActiveSoldierButton[maxGroundUnitsPerTeam];
            for (int i = 0; i < groundUnitsPerTeam; i++) {
                CreateEnemyGroundUnitButton(i);
            }
        }

        if (enemyTowerUnitButtons == null) {
            enemyTowerUnitButtons = new ActiveSoldierButton[enemyArcherSpawns.Count + enemyWizardSpawns.Count];
            for (int i = 0; i < enemyTowerUnitButtons.Length; i++) {
                GameObject soldierButtonObject = (GameObject)Instantiate(activeSoldierButtonPrefab.gameObject);
                enemyTowerUnitButtons[i] = soldierButtonObject.GetComponent<ActiveSoldierButton>();
                enemyTowerUnitButtons[i].button.inputCamera = uiCamera;
                Vector3 newPosition = enemyTowerUnitButtons[i].transform.position;
                newPosition.x = -newPosition.x;
                // Subtracting -1.2 in y raises the row by 1.2, matching the player's tower row on
                // the mirrored side.
                newPosition -= new Vector3(i * SoldierButtonOffset, -1.2f, 0);
                enemyTowerUnitButtons[i].transform.position = newPosition;
                enemyTowerUnitButtons[i].gameObject.SetActive(showEnemyButtons);
            }
        }
    }

    /// <summary>
    /// Destroys the button objects and nulls the arrays, so CreateActiveSoldierDocks rebuilds them
    /// in the next battle. The ground loops stop at groundUnitsPerTeam because only those entries
    /// were created.
    /// </summary>
    private void RemoveActiveSoldierDocks() {
        // this probably isn't needed since the Soldier Dock objects are rooted under the BattleObjectContainer, but you can't be too carefull
        if (playerGroundUnitButtons != null) {
            for (int i = 0; i < groundUnitsPerTeam; i++) {
                Destroy(playerGroundUnitButtons[i].gameObject);
            }
            playerGroundUnitButtons = null;
        }

        if (playerTowerUnitButtons != null) {
            for (int i = 0; i < playerTowerUnitButtons.Length; i++) {
                Destroy(playerTowerUnitButtons[i].gameObject);
            }
            playerTowerUnitButtons = null;
        }

        if (enemyGroundUnitButtons != null) {
            for (int i = 0; i < groundUnitsPerTeam; i++) {
                Destroy(enemyGroundUnitButtons[i].gameObject);
            }
            enemyGroundUnitButtons = null;
        }

        if (enemyTowerUnitButtons != null) {
            for (int i = 0; i < enemyTowerUnitButtons.Length; i++) {
                Destroy(enemyTowerUnitButtons[i].gameObject);
            }
            enemyTowerUnitButtons = null;
        }
    }

    /// <summary>
    /// Builds missing player queue buttons along one row: queue i moves i × 1.1 right and 1.5 down
    /// from the prefab position.
    /// </summary>
    private void CreateBattleQueueButtons() {
        for (int i = 0; i < playerQueues.Length; i++) {
            if (playerQueues[i].button == null) {
                playerQueues[i].CreateBattleQueueButton(true);
				playerQueues[i].button.gameObject.transform.position += new Vector3(i * queueButtonOffsetX, queueButtonOffsetY, 0);
            }
        }
    }

    /// <summary>
    /// Reactivates every existing battle button; enemy soldier buttons follow showEnemyButtons
    /// instead of being forced visible.
    /// </summary>
    public void ShowAllBattleButtons() {
        if (playerQueues != null) {
            for (int i = 0; i < playerQueues.Length; i++) {
                if (playerQueues[i].button) {
                    playerQueues[i].button.gameObject.SetActive(true);
                }
            }
        }
        if (enemyQueues != null) {
            for (int i = 0; i < enemyQueues.Length; i++) {
                if (enemyQueues[i].button) {
                    enemyQueues[i].button.gameObject.SetActive(true);
                }
            }
        }

        if (playerGroundUnitButtons != null) {
            for (int i = 0; i < groundUnitsPerTeam; i++) {
                playerGroundUnitButtons[i].gameObject.SetActive(true);
            }
        }

        if (playerTowerUnitButtons != null) {
            for (int i = 0; i < playerTowerUnitButtons.Length; i++) {
                playerTowerUnitButtons[i].gameObject.SetActive(true);
            }
        }

        if (enemyGroundUnitButtons != null) {
            for (int i = 0; i < groundUnitsPerTeam; i++) {
                enemyGroundUnitButtons[i].gameObject.SetActive(showEnemyButtons);
            }
        }

        if (enemyTowerUnitButtons != null) {
            for (int i = 0; i < enemyTowerUnitButtons.Length; i++) {
                enemyTowerUnitButtons[i].gameObject.SetActive(showEnemyButtons);
            }
        }
    }

    /// <summary>
    /// Deactivates every battle button. It expects both queue arrays to be assigned, while the
    /// soldier arrays may be null.
    /// </summary>
    public void HideAllBattleButtons() {
        for (int i = 0; i < playerQueues.Length; i++) {
            if (playerQueues[i].button) {
                playerQueues[i].button.gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < enemyQueues.Length; i++) {
            if (enemyQueues[i].button) {
                enemyQueues[i].button.gameObject.SetActive(false);
            }
        }

        if (playerGroundUnitButtons != null) {
            for (int i = 0; i < groundUnitsPerTeam; i++) {
                playerGroundUnitButtons[i].gameObject.SetActive(false);
            }
        }

        if (playerTowerUnitButtons != null) {
            for (int i = 0; i < playerTowerUnitButtons.Length; i++) {
                playerTowerUnitButtons[i].gameObject.SetActive(false);
            }
        }

        if (enemyGroundUnitButtons != null) {
            for (int i = 0; i < groundUnitsPerTeam; i++) {
                enemyGroundUnitButtons[i].gameObject.SetActive(false);
            }
        }

        if (enemyTowerUnitButtons != null) {
            for (int i = 0; i < enemyTowerUnitButtons.Length; i++) {
                enemyTowerUnitButtons[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Removes the queue buttons of both sides; the queue objects and their amounts are kept.
    /// </summary>
    private void RemoveBattleQueueButtons() {
        for (int i = 0; i < playerQueues.Length; i++) {
            playerQueues[i].RemoveBattleQueueButton();
        }
        RemoveEnemyBattleQueueButtons();
    }

    /// <summary>
    /// Safe to call while the enemy queues are unassigned; it then does nothing.
    /// </summary>
    public void RemoveEnemyBattleQueueButtons() {
        if (enemyQueues != null) {
            for (int i = 0; i < enemyQueues.Length; i++) {
                enemyQueues[i].RemoveBattleQueueButton();
            }
        }
    }

    /// <summary>
    /// While enemyQueues is null, the queue counters return 0 and AssignEnemyQueues has no old
    /// queues to clean up.
    /// </summary>
    public void DereferenceEnemyQueues() {
        // for attacking
        // this cleans up a reference in between battles so we don't accidentally allow the enemy to attack without refreshing the queue to the player's current state
        enemyQueues = null;
    }


	/// <summary>
	/// Checks in this order: a defending player who killed at least one enemy and faces no active
	/// enemy ground soldiers wins at once; any enemy queue still deploying blocks victory; any
	/// active enemy soldier blocks it; with a target, victory means the target is deactivated;
	/// without one, at least one kill is required. GetActiveSoldierCount also prunes dead slots as
	/// it counts.
	/// </summary>
	public bool hasPlayerWon
	{
		get {
			if (isEnemyAttacking && soldiersDestroyedByPlayer > 0 && GetActiveSoldierCount(enemyGroundUnitButtons) == 0) {
				return true;
			}

			// Expects enemyQueues to be assigned whenever the defending shortcut above does not
			// return.
			foreach (BattleQueue queue in enemyQueues) {
                // we can't declare a victory while the enemy is still adding units
                // this is a corner-case on triangle island when you sacrafice you objective tower(s) and your opponent can't build them back to victory
                if (queue.amountDeployed < queue.totalAmount)
                {
                    return false;
                }
			}
				
			if (GetActiveSoldierCount(enemyGroundUnitButtons) > 0 || GetActiveSoldierCount(enemyTowerUnitButtons) > 0)
			{
				return false;
			}

			// Unity's null comparison also treats a destroyed target as null, so a destroyed
			// target falls through to the kill check below.
			if (playerTarget != null) {
				return !playerTarget.isActiveAndEnabled;
			}

			// if we somehow don't have a target, we need to make sure a victory is only declared if player has taken at least a tower
			if (soldiersDestroyedByPlayer == 0 && towersDestroyedByPlayer == 0) {
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// Ends attack mode so the Update end checks and the withdraw button behave as in a normal
	/// battle.
	/// </summary>
	public void DoEnemyTookSettlement()
	{
		isEnemyAttacking = false;
	}

	/// <summary>
	/// Taking the target clears it and starts the player withdraw with its 60-second deadline; the
	/// second clear inside WithdrawAllPlayerSoldiers has no further effect.
	/// </summary>
	public void DoPlayerTookTarget()
	{
		playerTarget = null;
		
		WithdrawAllPlayerSoldiers();
	}

	public bool hasPlayerWithdrawn { get; private set; }
	public bool hasEnemyWithdrawn { get; private set; }
    

    /// <summary>
    /// The enemy counts as finished once it withdrew or won and no enemy ground soldier is active;
    /// tower soldiers are not counted.
    /// </summary>
    public bool hasEnemyFinishedWithdraw { get {
        return (hasEnemyWithdrawn || hasEnemyWon) && GetActiveSoldierCount(enemyGroundUnitButtons) == 0;
    } }
    
    /// <summary>
    /// True once the player withdrew and every player ground slot is empty.
    /// </summary>
    public bool hasPlayerFinishedWithdraw { get {
        return hasPlayerWithdrawn && GetActiveSoldierCount(playerGroundUnitButtons) == 0;
    } }
    
    /// <summary>
    /// Incremented only by the RegisterKill overloads and zeroed by StartBattle.
    /// </summary>
    public int towersDestroyedByEnemy { get; private set; }
    public int settlementsDestroyedByEnemy { get; private set; }
    public int soldiersDestroyedByEnemy { get; private set; }

    public int towersDestroyedByPlayer { get; private set; }
    public int soldiersDestroyedByPlayer { get; private set; }

    /// <summary>
    /// A single destroyed player settlement decides the battle for the enemy.
    /// </summary>
    public bool hasEnemyWon
    {
        get
        {
            if (settlementsDestroyedByEnemy > 0)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Withdraws both sides; each half does nothing when its side has already withdrawn.
    /// </summary>
    private void WithdrawAllSoldiers() {
        WithdrawAllPlayerSoldiers();
        WithdrawAllEnemySoldiers();
    }

	/// <summary>
	/// Only clears the flag and deadline; soldiers already withdrawing keep doing so.
	/// </summary>
	public void CancelPlayerWithdraw()
	{
		hasPlayerWithdrawn = false;
        forcePlayerWithdrawTime = -1;
	}

	/// <summary>
	/// Also clears the player's withdraw flag and both deadlines, but only enemy soldiers have
	/// their withdraw cancelled. Update calls this when the enemy was hit within the last 10
	/// seconds and the player has not withdrawn.
	/// </summary>
	public void CancelEnemyWithdraw()
	{
		hasEnemyWithdrawn = false;
		hasPlayerWithdrawn = false;
        forcePlayerWithdrawTime = -1;
        forceEnemyWithdrawTime = -1;
        
        foreach (Soldier soldier in enemySoldierList) {        
            soldier.CancelWithdraw();
		}
	}
    
    /// <summary>
    /// Runs once per withdraw: it clears the target, sets a deadline 60 seconds out (Time.time 100
    /// gives 160) and tells every player soldier, tower soldiers included, to begin withdrawing.
    /// Past the deadline Update forces an immediate withdraw and ends the battle.
    /// </summary>
    private void WithdrawAllPlayerSoldiers() {
        if (!hasPlayerWithdrawn) {
            playerTarget = null;
            forcePlayerWithdrawTime = Time.time + 60f;
            hasPlayerWithdrawn = true;
            foreach (Soldier soldier in playerSoldierList) {
                soldier.BeginWithdraw();
            }
        }
    }

    /// <summary>
    /// Same as the player withdraw for the enemy side, but the player target is kept.
    /// </summary>
    private void WithdrawAllEnemySoldiers() {
        if (!hasEnemyWithdrawn) {
            hasEnemyWithdrawn = true;
            forceEnemyWithdrawTime = Time.time + 60f;
            foreach (Soldier soldier in enemySoldierList) {
                soldier.BeginWithdraw();
            }
        }
    }

    /// <summary>
    /// Runs every frame, in battle or not. It clamps each queue's autoTrainLimit to at most 10 per
    /// active barracks and, when there is at least one barracks, to at least 1; with 2 barracks a
    /// limit of 25 becomes 20 and a limit of 0 becomes 1. It then asks TrainSoldier for another
    /// unit while the queue holds fewer than the limit, and TrainSoldier still checks money, unlock
    /// state and whether training is already running.
    /// </summary>
    private void UpdateAutoTraining() {
        if (CapGameManager.instance && CapGameManager.isLoaded) {
            maxTrainAmount = BattleTowerSite.GetActiveBarrackCount() * 10;

            for (int i = 0; i < playerQueues.Length; i++) {
                if (playerQueues[i].autoTrainLimit > maxTrainAmount) {
                    playerQueues[i].autoTrainLimit = maxTrainAmount;
                }
                if (maxTrainAmount > 0) {
                    playerQueues[i].autoTrainLimit = Mathf.Max(1, playerQueues[i].autoTrainLimit);
                }

                if (playerQueues[i].amountRemaining < playerQueues[i].autoTrainLimit) {
                    TrainSoldier(i);
                }
            }
        }
    }

	/// <summary>
	/// Number keys 1 to 4 start training for queues 0 to 3 through TrainSoldier, with the same
	/// checks as a tapped train button.
	/// </summary>
	private void UpdateTrainingHotKeys() {
		if (CapGameManager.instance && CapGameManager.isLoaded) {
			for (int i = 0; i < playerQueues.Length; i++) {
				KeyCode keyCode = KeyCode.Alpha1;
				if (i == 1)
				{
					keyCode = KeyCode.Alpha2;
				}
				if (i == 2)
				{
					keyCode = KeyCode.Alpha3;
				}
				if (i == 3)
				{
					keyCode = KeyCode.Alpha4;
				}
				
				if (Input.GetKeyDown(keyCode)) {
					TrainSoldier(i);
                }
            }
        }
    }

    /// <summary>
    /// Only active when debugKeys is set. Shift+F starts an attack from the first competitor with a
    /// nonzero quantity that is not destroyed; F alone makes the enemy withdraw and ends attack
    /// mode.
    /// </summary>
    private void UpdateDebugInput() {
        if (CapGameManager.instance && CapGameManager.instance.debugKeys) {
            if (Input.GetKeyDown(KeyCode.F)) {
                if (Input.GetKey(KeyCode.LeftShift)) {
                    for (int i = 0; i < CapGameManager.instance.competitors.Count; i++) {
                        if (CapGameManager.instance.competitors[i].quantity != 0 && !CapGameManager.instance.competitors[i].isDestroyed) {
                            EnemyAttackTimer.DoEnemyAttack(i);
                            return;
                        }
                    }
                } else {
                    WithdrawAllEnemySoldiers();
                    isEnemyAttacking = false;
                }
            }

            // Keys 8, 9 and 0 set the time scale to 1, 2 and 4.
            if (Input.GetKeyDown(KeyCode.Alpha8)) {
                Time.timeScale = 1;
            }
            if (Input.GetKeyDown(KeyCode.Alpha9)) {
                Time.timeScale = 2;
            }
            if (Input.GetKeyDown(KeyCode.Alpha0)) {
                Time.timeScale = 4;
            }

            // Keypad 1 to 4 call AddUnit(true) on queues 0 to 3; the queue count is not checked
            // first.
            if (Input.GetKeyDown(KeyCode.Keypad1)) {
                playerQueues[0].AddUnit(true);
            }
            if (Input.GetKeyDown(KeyCode.Keypad2)) {
                playerQueues[1].AddUnit(true);
            }
            if (Input.GetKeyDown(KeyCode.Keypad3)) {
                playerQueues[2].AddUnit(true);
            }
            if (Input.GetKeyDown(KeyCode.Keypad4)) {
                playerQueues[3].AddUnit(true);
            }

			// The same 9 and 0 presses also set one-shot flags that Serialize consumes on the next
			// save: 9 drops the saved upgrade data and 0 writes empty base and site blocks.
			if (Input.GetKeyDown(KeyCode.Alpha9)) {
				doClearUpgradeData = true;
				CapGameManager.ScheduleSave();
			}

			if (Input.GetKeyDown(KeyCode.Alpha0)) {
				doClearBuildingSites = true;
				CapGameManager.ScheduleSave();
			}
        }
    }

    /// <summary>
    /// Per-frame polling of debug keys, training hotkeys, the overlay and withdraw buttons, the
    /// per-soldier slot buttons and the upgrade tabs.
    /// </summary>
    private void UpdateInput() {
        UpdateDebugInput();
        UpdateTrainingHotKeys();

        if (battleUnitsButton.IsTapped()) {
            CapGameManager.instance.ShowGenericOverlay(battleUnitsOverlay, false, true, false);
        }

        if (withdrawButton.IsTapped()) {
            WithdrawAllPlayerSoldiers();
        }
        
        // A slot shows its withdraw button only while it holds a soldier and the player has not
        // withdrawn as a whole. The button flashes while that soldier withdraws; otherwise its
        // tint alpha is reset to 1 and the flash is turned off.
        if (playerGroundUnitButtons != null) {
            for (int i = 0; i < groundUnitsPerTeam; i++) {
                // these can become null in between buildings in SpawnPlayerGroundUnit
                if (playerGroundUnitButtons[i] && playerGroundUnitButtons[i].button) {
                    if (playerGroundUnitButtons[i].targetSoldier && !instance.hasPlayerWithdrawn) {
                        playerGroundUnitButtons[i].withdrawButton.gameObject.SetActive(true);
                        if (playerGroundUnitButtons[i].targetSoldier.isWithdrawing) {
                            playerGroundUnitButtons[i].withdrawButton.GetComponent<Flash>().enabled = true;
                        } else {
                            // update alpha
                            Color color = playerGroundUnitButtons[i].withdrawButton.GetComponent<Renderer>().material.GetColor("_TintColor");
                            color.a = 1;
                            playerGroundUnitButtons[i].withdrawButton.GetComponent<Renderer>().material.SetColor("_TintColor", color);

                            // update flash
                            playerGroundUnitButtons[i].withdrawButton.GetComponent<Flash>().enabled = false;
                        }
                        // A withdraw tap toggles that soldier's withdraw; only when it was not
                        // tapped does a tap on the slot itself point the camera at the soldier, so
                        // one tap never does both.
                        if (playerGroundUnitButtons[i].withdrawButton.IsTapped()) {
                            if (playerGroundUnitButtons[i].targetSoldier.isWithdrawing) {
                                playerGroundUnitButtons[i].targetSoldier.CancelWithdraw();
                            } else {
                                playerGroundUnitButtons[i].targetSoldier.BeginWithdraw();
                            }
                        } else if (playerGroundUnitButtons[i].button.IsTapped()) {
			                ViewManager.instance.selectedLookAtTarget = playerGroundUnitButtons[i].targetSoldier.gameObject;
                        }
                    } else {
                        playerGroundUnitButtons[i].withdrawButton.gameObject.SetActive(false);
                    }
                }
            }
        }

        // Tower soldiers have no individual withdraw, so their withdraw buttons are always hidden;
        // a tap only focuses the camera when the slot holds a soldier.
        if (playerTowerUnitButtons != null) {
            for (int i = 0; i < playerTowerUnitButtons.Length; i++) {
                playerTowerUnitButtons[i].withdrawButton.gameObject.SetActive(false);
                if (playerTowerUnitButtons[i].button.IsTapped() && playerTowerUnitButtons[i].targetSoldier) {
                    ViewManager.instance.selectedLookAtTarget = playerTowerUnitButtons[i].targetSoldier.gameObject;
                }
            }
        }

        // Each tab is visible only while the upgrades overlay shows; tapping it reopens the
        // overlay scrolled to 1 and shows its own container while hiding the other.
        if (soldierUpgradesButton) {
            soldierUpgradesButton.gameObject.SetActive(CapGameManager.isUpgradesOverlayShowing);
            if (soldierUpgradesButton.IsTapped()) {
                CapGameManager.instance.ShowGenericOverlay(null, true, true, true);
				CapGameManager.instance.overlayScrollBar.value = 1;
                CapGameManager.instance.HideUpgrades();
                soldierUpgradesContainer.SetActive(true);
                buildingUpgradesContainer.SetActive(false);
            }
        }

        if (buildingUpgradesButton) {
            buildingUpgradesButton.gameObject.SetActive(CapGameManager.isUpgradesOverlayShowing);
            if (buildingUpgradesButton.IsTapped()) {
                CapGameManager.instance.ShowGenericOverlay(null, true, true, true);
				CapGameManager.instance.overlayScrollBar.value = 1;
                CapGameManager.instance.HideUpgrades();
                soldierUpgradesContainer.SetActive(false);
                buildingUpgradesContainer.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Order per frame: input, auto-training, landscape and overlay upkeep, soldier unlocks, then
    /// either idle cleanup when no battle runs, or the battle flow. The battle flow creates enemy
    /// queue buttons, updates territory and withdraw state, handles the forced deadlines and status
    /// text, checks the end states, and finally spawns units and refreshes queue counts.
    /// </summary>
    void Update() {
        UpdateInput();

        UpdateAutoTraining();

        // should prevent debug script from obliterating the network in the middle of a battle
        InvestorsOverlay.doNotAllowReset = isBattleUnderway;

        if (CapGameManager.instance != null && CapGameManager.isLoaded) {
            if (!hasLoadedLandspace) {
                // The landscape follows the number of investor resets, so after 4 resets with 3
                // landscapes Landscape1 is loaded.
                LoadLandscape((int)CapGameManager.numberOfInvestorResets % numberOfLandscapes);
            }

            // The reset callback is reassigned every frame once the game manager is loaded.
            CapGameManager.instance.onInvestorReset = DoInvestorReset;

            if (CapGameManager.isACapGameUpgradeShowing) {
                soldierUpgradesContainer.SetActive(false);
                buildingUpgradesContainer.SetActive(false);
            }
        }

        // Hides both upgrade containers whenever the upgrades overlay is closed.
        if (!CapGameManager.isUpgradesOverlayShowing && CapGameManager.isLoaded) {
            soldierUpgradesContainer.SetActive(false);
            buildingUpgradesContainer.SetActive(false);
        }

        UpdateUpgradesOverlay();

        if (CapGameManager.instance) {
            // Owning enterprise 1 unlocks queue 1, enterprise 3 unlocks queue 2 and enterprise 5
            // unlocks queue 3. The isUnlocked check makes the statistic and the achievement
            // overlay fire only once per unlock.
            if (CapGameManager.instance.enterprises[1].quantity >= 1 && !playerQueues[1].isUnlocked) {
                playerQueues[1].Unlock();
				Kongregate.SubmitStatistic("Soldier1Unlocked", 1);
                ViewManager.ShowAchievementOverlay("New Soldier Unlocked!", "You can now train " + Soldier.GetName(1) + "s!", Soldier.GetIconTexture(1));
            }
            if (CapGameManager.instance.enterprises[3].quantity >= 1 && !playerQueues[2].isUnlocked) {
                playerQueues[2].Unlock();
				Kongregate.SubmitStatistic("Soldier2Unlocked", 1);
				ViewManager.ShowAchievementOverlay("New Soldier Unlocked!", "You can now train " + Soldier.GetName(2) + "s!", Soldier.GetIconTexture(2));
            }
            if (CapGameManager.instance.enterprises[5].quantity >= 1 && !playerQueues[3].isUnlocked) {
                playerQueues[3].Unlock();
				Kongregate.SubmitStatistic("Soldier3Unlocked", 1);
				ViewManager.ShowAchievementOverlay("New Soldier Unlocked!", "You can now train " + Soldier.GetName(3) + "s!", Soldier.GetIconTexture(3));
            }
        }

        // Idle branch: it restores civilians and resets the battle UI and deadlines.
        if (!isBattleUnderway) {
            // show civilians
            if (CapGameManager.instance && ViewManager.instance.GetMode() != ViewManager.Mode.Overview) {
                CivilianManager.ShowAllCivilians();
            }

            // If a slot still holds an active soldier after the battle ended, those soldiers are
            // pulled out immediately and isBattleUnderway is set true again, so the battle branch
            // runs on the next frame and can end the battle normally.
            if (GetActiveSoldierCount(playerGroundUnitButtons) > 0) {
                Debug.LogError("BattleManager Update STATE ERROR: battle is no longer underway but player units are still active.  This should never happen.");
                foreach (Soldier soldier in playerSoldierList) {
                    soldier.DoImmediateWithdraw();
                }
                isBattleUnderway = true;
                return;
            }
            if (GetActiveSoldierCount(enemyGroundUnitButtons) > 0) {
                Debug.LogError("BattleManager Update STATE ERROR: battle is no longer underway but enemy units are still active.  This should never happen.");
                foreach (Soldier soldier in enemySoldierList) {
                    soldier.DoImmediateWithdraw();
                }
                isBattleUnderway = true;
                return;
            }
            // With no soldiers left, the idle UI is restored: no target indicator or withdraw
            // button, the attack meter visible and any deadline cleared.
            attackTargetIndicator.SetActive(false);
            withdrawButton.gameObject.SetActive(false);
            attackTimer.attackMeter.gameObject.SetActive(true);
            battleStateIndicator.text = string.Empty;
            forcePlayerWithdrawTime = -1f;
            forceEnemyWithdrawTime = -1f;
            playerTarget = null;

            // allow the tutorials to call for battle again
            CapGameManager.doNotShowTutorials = false;
            return;
        }

        // Enemy queue buttons are made here lazily because AssignEnemyQueues can replace the
        // queues between battles. Each is mirrored: x is negated, then it moves i × 1.1 further
        // left and 1.5 down.
        for (int i = 0; i < enemyQueues.Length; i++) {
            if (enemyQueues[i].button == null) {
                enemyQueues[i].CreateBattleQueueButton(false);
                Vector3 newPosition = enemyQueues[i].button.gameObject.transform.position;
                newPosition.x = -newPosition.x;
                newPosition += new Vector3(-i * queueButtonOffsetX, queueButtonOffsetY, 0);
                enemyQueues[i].button.gameObject.transform.position = newPosition;
            }
        }

        // remove civilians
        // disable interactions with the message 
        CapGameManager.doNotShowTutorials = true;
        // Civilians are hidden only when the game manager exists.
        if (CapGameManager.instance) {
            CivilianManager.HideAllCivilians();
        }

        // Territory is recomputed before the withdraw decisions below, which depend on it.
        UpdatePlayersInEnemyTerritory();

        // An enemy withdraw is undone when player soldiers are inside the enemy territory or the
        // enemy was hit in the last 10 seconds, and every enemy soldier picks a new target.
        if (hasEnemyWithdrawn) {
            // cancel withdraw if re-entering territory
            if (arePlayersInEnemyTerritory || wasEnemyAttackedRecently) {
                hasEnemyWithdrawn = false;

                foreach (Soldier soldier in enemySoldierList)
                {
                    soldier.FindNewTarget(true);
                }
            }
        }

        attackTimer.attackMeter.gameObject.SetActive(false);
		battleStateIndicator.text = string.Empty;

		// The indicator hovers 1.1 units above the target's meter, and only while attacking a live
		// target without having withdrawn.
		if (!isEnemyAttacking && playerTarget != null && playerTarget.isActiveAndEnabled && !hasPlayerWithdrawn)
		{
			attackTargetIndicator.gameObject.SetActive(true);
            attackTargetIndicator.transform.position = playerTarget.meter.transform.position;
			attackTargetIndicator.transform.position += new Vector3(0, queueButtonOffsetX, 0);
		} else {
			attackTargetIndicator.gameObject.SetActive(false);
		}
  
        // When either deadline passes, both sides are removed immediately and the battle ends; the
        // player deadline is checked first. Update does not return here, so the following steps
        // still run this frame, while SpawnPlayers and SpawnEnemies return early because
        // isBattleUnderway is now false.
        if (forcePlayerWithdrawTime > 0 && Time.time > forcePlayerWithdrawTime) {        
            foreach (Soldier soldier in playerSoldierList) {
                soldier.DoImmediateWithdraw();
            }
            foreach (Soldier soldier in enemySoldierList) {
                soldier.DoImmediateWithdraw();
            }

            EndBattle();
        }
        else if (forceEnemyWithdrawTime > 0 && Time.time > forceEnemyWithdrawTime) {
            foreach (Soldier soldier in playerSoldierList) {
                soldier.DoImmediateWithdraw();
            }
            foreach (Soldier soldier in enemySoldierList) {
                soldier.DoImmediateWithdraw();
            }

            EndBattle();
        }

		// The countdown truncates to whole seconds: a deadline of 160 at Time.time 142.7 shows
		// "Player Withdraw: 17".
		if (isEnemyAttacking) {
			withdrawButton.gameObject.SetActive(false);
			battleStateIndicator.text = "Under attack!";
		} else if (!hasPlayerWithdrawn && !hasEnemyWithdrawn) {			
			battleStateIndicator.text = string.Empty;
			withdrawButton.gameObject.SetActive(true);
        } else if (hasPlayerWithdrawn) {
            battleStateIndicator.text = "Player Withdraw: " + (int)(forcePlayerWithdrawTime - Time.time);
            withdrawButton.gameObject.SetActive(false);
        } else if (hasEnemyWithdrawn) {
            battleStateIndicator.text = "Enemy Withdraw: " + (int)(forceEnemyWithdrawTime - Time.time);
        }

        // Destroying any enemy tower turns a defence into a normal battle.
        if (towersDestroyedByPlayer > 0) {
            isEnemyAttacking = false;
        }

        // Defeat: the sign shows once, both sides withdraw, and the battle ends once the enemy has
        // no ground soldiers and the player's ground slots are empty.
        if (hasEnemyWon) {
            isEnemyAttacking = false;

            if (!hasShownEndSign)
            {
                hasShownEndSign = true;
                defeatSign.SetActive(true);
                defeatSign.GetComponent<MoveTo>().MoveIn(4);
            }
            
            WithdrawAllSoldiers();
            if (hasEnemyFinishedWithdraw && GetActiveSoldierCount(playerGroundUnitButtons) == 0) {
                EndBattle();
            }
            return;
        } else if (hasPlayerWon) {
			// Victory: the sign shows once and both sides withdraw. The battle ends once the
			// player has finished withdrawing and no enemy ground soldier remains.
			isEnemyAttacking = false;

            if (!hasShownEndSign) {
                hasShownEndSign = true;
                victorySign.SetActive(true);
                victorySign.GetComponent<MoveTo>().MoveIn(4);
            }

            if (!hasPlayerWithdrawn || !hasEnemyWithdrawn)
            {
                WithdrawAllSoldiers();
            }

            if (hasPlayerFinishedWithdraw && GetActiveSoldierCount(enemyGroundUnitButtons) == 0) {
                EndBattle();
            }
            return;
        } else if (hasPlayerWithdrawn) {
            // After a player withdraw the enemy follows only if it was not hit recently and no
            // player soldier is in its territory. The battle ends as a draw unless the player won.
            if (!wasEnemyAttackedRecently && !arePlayersInEnemyTerritory) {
                WithdrawAllEnemySoldiers();
            }

            if (!isEnemyAttacking && hasPlayerFinishedWithdraw && GetActiveSoldierCount(enemyGroundUnitButtons) == 0) {
                EndBattle();

                // if no one won, display "Draw".
				if (!hasPlayerWon && !hasShownEndSign) {
					// The draw sign shows only when no other end sign was shown this battle.
					hasShownEndSign = true;
					drawSign.SetActive(true);
					drawSign.GetComponent<MoveTo>().MoveIn(4);
					return;
				}
            }
        } else if (!isEnemyAttacking && !arePlayersInEnemyTerritory && GetActiveSoldierCount(playerGroundUnitButtons) == 0 && soldiersDestroyedByEnemy > 0 && !wasEnemyAttackedRecently) {
            // The enemy gives up when it is not attacking, no player ground soldier is left or in
            // its territory, it has killed at least one player soldier, and it was not hit
            // recently.
            WithdrawAllEnemySoldiers();

            if (hasEnemyFinishedWithdraw && GetActiveSoldierCount(playerGroundUnitButtons) == 0) {
                if (!hasShownEndSign && hasEnemyWon) {
                    WithdrawAllSoldiers();
                }

				EndBattle();
            }
            return;
        }

        // A recent hit on the enemy cancels the enemy withdraw while the player is still fighting.
        if (wasEnemyAttackedRecently && !hasPlayerWithdrawn)
        {
            CancelEnemyWithdraw();
        }

        // Spawning runs only when no end state returned above.
        UpdateAutoDeploy();

        SpawnPlayers();
        SpawnEnemies();

        // Refreshes the amount shown on each side's queue buttons.
        foreach (BattleQueue queue in playerQueues) {
            queue.UpdateButtonAmount();
        }
        foreach (BattleQueue queue in enemyQueues) {
            queue.UpdateButtonAmount();
        }
    }

    /// <summary>
    /// Skipped once the battle is decided, after a player withdraw, or with no active barracks. For
    /// each queue with auto-deploy purchased, it tops up until that many soldiers of the queue's
    /// type are on the field, one spawn per queue per frame; queues without the purchase have their
    /// setting zeroed.
    /// </summary>
    private void UpdateAutoDeploy() {
        if (hasPlayerWithdrawn || hasEnemyWon || hasPlayerWon)
        {
            return;
        }

        if (BattleTowerSite.GetActiveBarrackCount() <= 0)
        {
            return;
        }

        for (int i = 0; i < playerQueues.Length; i++)
        {
            if (!BuildingUpgrade.IsAutoDeployPurchased(i))
            {
                playerQueues[i].autoDeployAmount = 0;
                continue;
            }

            // Instances carry Unity's "(Clone)" suffix, so a soldier named "ArcherSoldier" matches
            // the instance "ArcherSoldier(Clone)" by substring.
            int active = GetActiveSoldierCount(playerGroundUnitButtons, true, playerQueues[i].prefab.GetComponent<Soldier>().name);
            if (active < playerQueues[i].autoDeployAmount)
            {
                SpawnPlayerGroundUnit(i, true);
            }
        }
    }

    /// <summary>
    /// One-shot flags set by the debug keys or DoInvestorReset and cleared by Serialize after use.
    /// </summary>
    bool doClearUpgradeData;
	bool doClearBuildingSites;

    /// <summary>
    /// Soldier index from 0 to 3 whose upgrades the soldier tab lists, set by tapping a select
    /// button.
    /// </summary>
    int selectedSoldierUpgradeType;

    /// <summary>
    /// While the upgrades overlay shows, this rebuilds the scroll list from
    /// PurchaseableUpgrade.upgradeList each frame, filtered by the open tab. On the soldier tab
    /// only the selected soldier's upgrades appear, plus SoldierIncreaseAttackSlots ones; the
    /// building tab shows only building upgrades. It also decides which upgrades show the purchase
    /// overlay.
    /// </summary>
    private void UpdateUpgradesOverlay() {
        if (!CapGameManager.isLoaded)
        {
            return;
        }

        if (CapGameManager.isUpgradesOverlayShowing) {
            // Clearing first keeps items from piling up, since they are added again every frame.
            if (soldierUpgradesContainer.activeSelf || buildingUpgradesContainer.activeSelf) {
                CapGameManager.instance.genericOverlay.GetComponent<GenericOverlay>().scrollingList.scrollingItems.Clear();
            }

            int overlayItems = 0;
            for (int i = 0; i < PurchaseableUpgrade.upgradeList.Count; i++) {
                PurchaseableUpgrade upgrade = PurchaseableUpgrade.upgradeList[i];
                if (upgrade == null) {
                    Debug.LogError("UpdateUpgradesOverlay does not have correct upgrade type!");
                    continue;
                }

                if (soldierUpgradesContainer.activeSelf) {
                    if (upgrade as SoldierUpgrade == null) {
                        upgrade.gameObject.SetActive(false);
                        continue;
                    }
                    // Select buttons appear for unlocked soldiers, or for every soldier once an
                    // investor reset has happened.
                    for (int z = 0; z < soldierUpgradeSelectButtons.Count; z++) {
                        if (IsSoldierUnlocked(z) || CapGameManager.numberOfInvestorResets >= 1) {
                            soldierUpgradeSelectButtons[z].gameObject.SetActive(true);
                            if (soldierUpgradeSelectButtons[z].IsTapped()) {
                                selectedSoldierUpgradeType = z;
                            }
                        } else {
                            soldierUpgradeSelectButtons[z].gameObject.SetActive(false);
                        }
                    }
                    
                    if (upgrade.target != selectedSoldierUpgradeType && upgrade.type != PurchaseableUpgrade.Type.SoldierIncreaseAttackSlots) {
                        upgrade.gameObject.SetActive(false);

                        continue;
                    }                    
                } else if (buildingUpgradesContainer.activeSelf) {
                    if (upgrade as BuildingUpgrade == null) {
                        upgrade.gameObject.SetActive(false);
                        continue;
                    }
                }

                // Purchased one-time upgrades are hidden but still counted, which pushes later
                // items toward the purchase overlay threshold below.
                if (upgrade.isPurchased && !upgrade.typeSupportsOnOff) {
                    upgrade.gameObject.SetActive(false);
                    overlayItems++;
                    continue;
                }

                SoldierUpgrade soldierUpgrade = upgrade as SoldierUpgrade;
                // Upgrades for locked soldiers stay hidden until the first investor reset.
                if (soldierUpgrade != null && !IsSoldierUnlocked(soldierUpgrade.target) && CapGameManager.numberOfInvestorResets < 1) {
                    upgrade.gameObject.SetActive(false);
                    continue;
                }

                // For soldier upgrades, the purchase overlay is withheld until five items have
                // been counted, so the first five counted items never show it; building upgrades
                // show it whenever they are unaffordable and not yet purchased.
                bool displayOverlayOK = true;
                if (soldierUpgrade && (overlayItems < 5))
                {
                    displayOverlayOK = false;
                }

                if (!upgrade.isPurchased && upgrade.cost > CapGameManager.money && displayOverlayOK) {
                    upgrade.purchaseOverlay.gameObject.SetActive(true);
                } else {
                    upgrade.purchaseOverlay.gameObject.SetActive(false);
                }
                
                upgrade.gameObject.transform.localPosition = Vector3.zero;
                CapGameManager.instance.genericOverlay.GetComponent<GenericOverlay>().scrollingList.scrollingItems.Add(upgrade.gameObject);
                overlayItems++;
            }
        }
    }

    /// <summary>
    /// Points every player soldier, tower soldiers included, at the new target and forces a
    /// retarget. newTarget must not be null, since its gameObject is read for each soldier.
    /// </summary>
    public void SetNewPlayerTarget(DamageableObject newTarget) {
        playerTarget = newTarget;
        foreach (Soldier soldier in playerSoldierList) {
            soldier.SetTarget(newTarget.gameObject);
            soldier.FindNewTarget(true);
        }
    }

	/// <summary>
	/// Logs the purchase and forwards the product id.
	/// </summary>
	public void OnUnibillPurchased(Unibill.PurchaseEvent e) {
        Debug.Log("BATTLEMANAGER: Purchase recieved: " + e.PurchasedItem.Id);
        Debug.Log("BATTLEMANAGER: Receipt: " + e.Receipt);
        Debug.Log(String.Format("{0} has now been purchased {1} times.", e.PurchasedItem.name, Unibiller.GetPurchaseCount(e.PurchasedItem)));

        DoItemPurchase(e.PurchasedItem.Id);
    }

    /// <summary>
    /// Kongregate reports the item identifier as a string, which is forwarded unchanged.
    /// </summary>
    public void OnKongPurchase(object sender, string item) {
        DoItemPurchase(item);
    }

    /// <summary>
    /// Matching is by substring and both checks run, so an item string containing both ids grants
    /// both upgrades; each match adds one in-app upgrade.
    /// </summary>
    private void DoItemPurchase(string item) {
        if (item.Contains(soldierIapID)) {
            SoldierUpgrade.AddIapUpgrade();
        }

        if (item.Contains(buildingIapID)) {
            BuildingUpgrade.AddIapUpgrade();
        }
    }

    /// <summary>
    /// True when any player soldier stands inside the marker bounds. Without a marker the players
    /// always count as inside, so the territory checks never let the enemy withdraw.
    /// </summary>
    private void UpdatePlayersInEnemyTerritory() {
        if (territoryMarker != null) {
            arePlayersInEnemyTerritory = false;
            foreach (Soldier soldier in playerSoldierList) {
                if (territoryMarker.bounds.Contains(soldier.transform.position)) {
                    arePlayersInEnemyTerritory = true;
                }
            }
        } else {
            arePlayersInEnemyTerritory = true;
        }
    }



    /// <summary>
    /// Clears the battle flag first, then removes both sides' queue buttons and all soldier
    /// buttons; the queues and their amounts survive for the next battle.
    /// </summary>
    private void EndBattle() {
        isBattleUnderway = false;
        RemoveBattleQueueButtons();
        RemoveActiveSoldierDocks();
    }

    /// <summary>
    /// A new deployment cancels the player's withdraw flag. The unit is created inactive as a
    /// pending spawn in the right-most ground area, optionally limited to barracks, and placed
    /// later by SpawnPlayers; with no area nothing happens.
    /// </summary>
    private void SpawnPlayerGroundUnit(int soldierIndex, bool spawnOnlyFromBarracks = false) {
        hasPlayerWithdrawn = false;

        SpawnArea area = GetClosestPlayerGroundSpawn(spawnOnlyFromBarracks);
        if (area)
        {
            SpawnPendingSoldier(playerQueues[soldierIndex], area, playerGroundUnitButtons);
        }
    }

    /// <summary>
    /// Handles player deployment each frame: queue button taps or Q, W, E and R deploy to ground
    /// while slots remain, tower slots are filled, and pending soldiers are placed.
    /// </summary>
    private void SpawnPlayers() {
        if (!isBattleUnderway) {
            // shouldn't happen
            return;
        }
        if (hasPlayerWithdrawn) {
            return;
        }

        int deployed = 0;

        bool anySpawned = false;
        // The free slot check happens once per frame before the loop, and SpawnPendingSoldier
        // makes its own slot check for each request.
        deployed = GetActiveSoldierCount(playerGroundUnitButtons);

        if (deployed < groundUnitsPerTeam) {
            for (int i = 0; i < playerQueues.Length; i++) {
				KeyCode keyCode = KeyCode.Q;
				if (i == 1)
				{
					keyCode = KeyCode.W;
				}
				if (i == 2)
				{
					keyCode = KeyCode.E;
				}
				if (i == 3)
				{
					keyCode = KeyCode.R;
				}

				if (playerQueues[i].button.IsTapped() || Input.GetKeyDown(keyCode)) {
                    SpawnPlayerGroundUnit(i);
                    anySpawned = true;
                }
            }
        }

        // Archers are mounted first; a wizard is tried only when nothing else spawned this frame,
        // so one tower mount at most per frame.
        if (!hasPlayerWithdrawn) {
            if (SpawnSoldierToTower(playerArcherSpawns, Soldier.Type.Archer, playerQueues, playerTowerUnitButtons)) {
                anySpawned = true;
            }
            if (!anySpawned && SpawnSoldierToTower(playerWizardSpawns, Soldier.Type.Wizard, playerQueues, playerTowerUnitButtons)) {
                anySpawned = true;
            }
        }

        // Placed spawns are collected first and removed afterwards, because a List cannot be
        // changed while it is being enumerated.
        List<PendingSpawn> placedSpawns = new List<PendingSpawn>();
        foreach (PendingSpawn spawn in pendingSpawns) {
            if (PlaceSoldierInSpawnArea(spawn.areaToSpawn, spawn.soldierToSpawn)) {
                anySpawned = true;
                placedSpawns.Add(spawn);
            }
        }

        foreach (PendingSpawn spawn in placedSpawns) {
            pendingSpawns.Remove(spawn);
        }
    }

    /// <summary>
    /// Picks the area with the greatest x. Unlike GetNextAvailableSpawnArea it ignores the
    /// half-second cooldown and whether the tower died.
    /// </summary>
    private SpawnArea GetClosestPlayerGroundSpawn(bool spawnOnlyFromBarracks = false) {
        SpawnArea result = null;
        
        foreach (SpawnArea spawn in playerGroundSpawns) {
            // the following code slam dunks things.
            // the way this should probably be done is to make the selection factor if the Barrack has an opening
            // but feels sufficient
            bool isTypeValid = true;
            // With barracks-only set, areas of any other tower type are skipped.
            if (spawnOnlyFromBarracks && spawn.containingTower.type != BattleTower.Type.Barracks)
                isTypeValid = false;

            if (isTypeValid) {
                if (result == null || spawn.transform.position.x > result.transform.position.x) {
                    result = spawn;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Mounts one soldier of the given type into the right-most ready tower area when the queues
    /// still hold undeployed units of that type. Returns true whenever a spawn was attempted, even
    /// if SpawnSoldierOfType returned null.
    /// </summary>
    private bool SpawnSoldierToTower(List<SpawnArea> spawnAreas, Soldier.Type type, BattleQueue[] soldierQueues, ActiveSoldierButton[] targetButtons) {
        bool anySpawned = false;
        SpawnArea spawn = GetNextAvailableSpawnArea(spawnAreas, true);
        Soldier soldier = null;
        if (spawn != null && GetTypeCount(type, soldierQueues) > 0) {
            soldier = SpawnSoldierOfType(soldierQueues, type, spawn, targetButtons);
            anySpawned = true;
        }
        if (soldier != null) {
            soldier.MountToTower(spawn);
        }

        return anySpawned;
    }

    /// <summary>
    /// The enemy deploys only while attacking, or while hit in the last 10 seconds, or while player
    /// ground soldiers are present and inside its territory.
    /// </summary>
    private void SpawnEnemies() {
        if (!isBattleUnderway) {
            // shouldn't happen
            return;
        }
        if (!isEnemyAttacking && GetActiveSoldierCount(playerGroundUnitButtons) == 0 && !wasEnemyAttackedRecently) {
            return;
        }
        if (!isEnemyAttacking && !arePlayersInEnemyTerritory && !wasEnemyAttackedRecently) {
            return;
        }
        // Enemy towers try both an archer and a wizard every frame, unlike the player's one mount
        // per frame.
        SpawnSoldierToTower(enemyArcherSpawns, Soldier.Type.Archer, enemyQueues, enemyTowerUnitButtons);
        SpawnSoldierToTower(enemyWizardSpawns, Soldier.Type.Wizard, enemyQueues, enemyTowerUnitButtons);

        // Ground spawns go to the left-most ready area, one per frame. Random.Range(0, 5) yields 0
        // to 4, so with stock of every type an archer comes 20% of the time, a wizard 0.8 × 0.2 =
        // 16% and a melee soldier 64%.
        int deployed = GetActiveSoldierCount(enemyGroundUnitButtons);
        if (deployed < groundUnitsPerTeam) {
            SpawnArea spawn = GetNextAvailableSpawnArea(enemyGroundSpawns, false);
            if (spawn != null) {
                if (Random.Range(0, 5) == 0 && GetTypeCount(Soldier.Type.Archer, enemyQueues) > 0) {
                    SpawnSoldierOfType(enemyQueues, Soldier.Type.Archer, spawn, enemyGroundUnitButtons);
                } else if (Random.Range(0, 5) == 0 && GetTypeCount(Soldier.Type.Wizard, enemyQueues) > 0) {
                    SpawnSoldierOfType(enemyQueues, Soldier.Type.Wizard, spawn, enemyGroundUnitButtons);
                } else {
                    SpawnSoldierOfType(enemyQueues, Soldier.Type.HandToHand, spawn, enemyGroundUnitButtons);
                }
            } else {
                // no space available to spawn!
            }
        }
    }

    /// <summary>
    /// Sums undeployed units over the queues of this type: a 5-of-which-2-deployed queue and a
    /// 3-of-3 queue give 3.
    /// </summary>
    private int GetTypeCount(Soldier.Type type, BattleQueue[] queues) {
        int count = 0;
        foreach (BattleQueue queue in queues) {
            if (queue.prefab.GetComponent<Soldier>().type == type) {
                count += queue.totalAmount - queue.amountDeployed;
            }
        }
        return count;
    }

    /// <summary>
    /// Builds a new list each call with only existing, active towers of the enemy side.
    /// </summary>
    public List<DamageableObject> enemyTowerList {
        get {
            List<DamageableObject> result = new List<DamageableObject>();
            for (int i = 0; i < enemyTowers.Length; i++) {
                if (enemyTowers[i] && enemyTowers[i].isActiveAndEnabled) {
                    result.Add(enemyTowers[i]);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Same filtering for the player's towers; requires StartBattle to have assigned playerTowers.
    /// </summary>
    public List<DamageableObject> playerTowerList {
        get {
            List<DamageableObject> result = new List<DamageableObject>();
            for (int i = 0; i < playerTowers.Length; i++) {
                if (playerTowers[i] && playerTowers[i].isActiveAndEnabled) {
                    result.Add(playerTowers[i]);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Lists every slot holding a soldier, pending ones included. It requires both player button
    /// arrays to exist, unlike enemySoldierList, which returns an empty list when they are null.
    /// </summary>
    public List<DamageableObject> playerSoldierList {
        get {
            List<DamageableObject> result = new List<DamageableObject>();
            for (int i = 0; i < groundUnitsPerTeam; i++) {
                if (playerGroundUnitButtons[i].targetSoldier) {
                    result.Add(playerGroundUnitButtons[i].targetSoldier);
                }
            }
            for (int i = 0; i < playerTowerUnitButtons.Length; i++) {
                if (playerTowerUnitButtons[i].targetSoldier) {
                    result.Add(playerTowerUnitButtons[i].targetSoldier);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Null arrays are skipped, so this is safe before a battle or after EndBattle.
    /// </summary>
    public List<DamageableObject> enemySoldierList {
        get {
            List<DamageableObject> result = new List<DamageableObject>();
            if (enemyGroundUnitButtons != null) {
                for (int i = 0; i < groundUnitsPerTeam; i++) {
                    if (enemyGroundUnitButtons[i].targetSoldier) {
                        result.Add(enemyGroundUnitButtons[i].targetSoldier);
                    }
                }
            }
            if (enemyTowerUnitButtons != null) {
                for (int i = 0; i < enemyTowerUnitButtons.Length; i++) {
                    if (enemyTowerUnitButtons[i].targetSoldier) {
                        result.Add(enemyTowerUnitButtons[i].targetSoldier);
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// An area is ready 0.5 seconds after its lastSpawnTime if its tower is alive; among ready
    /// areas it returns the greatest x when sortByXMax is set and the smallest x otherwise. With
    /// ready areas at x = 3 and x = 7, the greatest-x search returns the area at 7. Returns null
    /// when none is ready; lastSpawnTime is not updated here.
    /// </summary>
    public SpawnArea GetNextAvailableSpawnArea(List<SpawnArea> spawns, bool sortByXMax) {
        float bestX;
        if (sortByXMax) {
            bestX = float.MinValue;
        } else {
            bestX = float.MaxValue;
        }
        SpawnArea spawn = null;
        foreach (SpawnArea test in spawns) {
            if (Time.time > test.lastSpawnTime + 0.5f && !test.containingTower.isDead) {
                if (sortByXMax) {
                    if (test.transform.position.x > bestX) {
                        spawn = test;
                        bestX = test.transform.position.x;
                    }
                } else {
                    if (test.transform.position.x < bestX) {
                        spawn = test;
                        bestX = test.transform.position.x;
                    }
                }
            }
        }

        return spawn;
    }

    /// <summary>
    /// Spawns directly into player ground slots, placing the soldier at once rather than as a
    /// pending spawn.
    /// </summary>
    private Soldier SpawnPlayerSoldierFromQueue(BattleQueue queue, SpawnArea area) {
        return SpawnSoldier(queue, area, playerGroundUnitButtons);
    }

    /// <summary>
    /// Picks one queue of the type at random, whether or not it still holds units; when the chosen
    /// queue is used up, SpawnSoldier returns null.
    /// </summary>
    private Soldier SpawnSoldierOfType(BattleQueue[] queues, Soldier.Type type, SpawnArea area, ActiveSoldierButton[] buttonArray) {
        List<BattleQueue> availableQueues = new List<BattleQueue>();
        foreach (BattleQueue queue in queues) {
            if (queue.prefab.GetComponent<Soldier>().type == type) {
                availableQueues.Add(queue);
            }
        }
        if (availableQueues.Count == 0) {
            Debug.LogError("SpawnSoldierOfType: did not find a soldier of type " + type);
            return null;
        }
        return SpawnSoldier(availableQueues[Random.Range(0, availableQueues.Count)], area, buttonArray);
    }

    /// <summary>
    /// Reserves a slot immediately by assigning the inactive soldier to the first free button, so
    /// slot counts include it before it appears. isPending keeps GetActiveSoldierCount from freeing
    /// that slot while the soldier is still inactive.
    /// </summary>
    private void SpawnPendingSoldier(BattleQueue targetQueue, SpawnArea spawnArea, ActiveSoldierButton[] buttonArray) {
        if (targetQueue.amountDeployed >= targetQueue.totalAmount) {
            return;
        }
        int nextIndex = 0;
        // find next open button entry
        for (nextIndex = 0; nextIndex < buttonArray.Length && buttonArray[nextIndex] != null && buttonArray[nextIndex].targetSoldier != null; nextIndex++) { }
        // A null entry ends the search, so once all groundUnitsPerTeam slots are full the entry
        // past them, which is null, stops the spawn.
        if (nextIndex >= buttonArray.Length || buttonArray[nextIndex] == null) {
            return;
        }

        if (battleObjectContainer == null) {
            battleObjectContainer = new GameObject("Battle Object Container");
        }

        // The deployment is counted before placement, and a pending soldier keeps its count even
        // if placement keeps failing.
        targetQueue.amountDeployed++;
        GameObject soldierObject = (GameObject)Instantiate(targetQueue.prefab.gameObject);
        soldierObject.transform.parent = battleObjectContainer.transform;

        buttonArray[nextIndex].AssignSoldier(soldierObject.GetComponent<Soldier>());

        PendingSpawn pendingSpawn = new PendingSpawn();
        pendingSpawn.soldierToSpawn = soldierObject.GetComponent<Soldier>();
        pendingSpawn.areaToSpawn = spawnArea;
        // Hidden until PlaceSoldierInSpawnArea accepts it during a later SpawnPlayers pass.
        soldierObject.SetActive(false);

        pendingSpawns.Add(pendingSpawn);
    }

    /// <summary>
    /// Spawns and places a soldier in one step. If placement fails, the deployment count is rolled
    /// back and the object destroyed. Its slot search does not stop at null entries, so callers
    /// must make sure a created free slot exists, as SpawnEnemies does with its deployed below
    /// groundUnitsPerTeam check.
    /// </summary>
    private Soldier SpawnSoldier(BattleQueue targetQueue, SpawnArea spawnArea, ActiveSoldierButton[] buttonArray) {
        if (targetQueue.amountDeployed >= targetQueue.totalAmount) {
            return null;
        }
        int nextIndex = 0;
        // find next open button entry
        for (nextIndex = 0; nextIndex < buttonArray.Length && buttonArray[nextIndex].targetSoldier != null; nextIndex++) { }
        if (nextIndex >= buttonArray.Length) {
            return null;
        }

        if (battleObjectContainer == null) {
            battleObjectContainer = new GameObject("Battle Object Container");
        }

        targetQueue.amountDeployed++;
        GameObject soldierObject = (GameObject)Instantiate(targetQueue.prefab.gameObject);
        Soldier soldier = soldierObject.GetComponent<Soldier>();

        // The button is assigned only after a successful placement, so a failed attempt leaves no
        // slot taken.
        if (PlaceSoldierInSpawnArea(spawnArea, soldier)) {
            buttonArray[nextIndex].AssignSoldier(soldier);
            
            return soldier;
        }

        Debug.LogError("SpawnSoldier: spawn attempt failed!!");
        targetQueue.amountDeployed--;

        Destroy(soldier.gameObject);
        return null;
    }

    /// <summary>
    /// Static and reliant on battleObjectContainer having been created by a spawn method
    /// beforehand. On success it reparents the soldier and records the area as its starting
    /// location.
    /// </summary>
    private static bool PlaceSoldierInSpawnArea(SpawnArea spawnArea, Soldier soldier) {
        if (spawnArea.SpawnInArea(soldier.gameObject)) {
            soldier.transform.parent = battleObjectContainer.transform;

            // used to place the soldier on terrain that is above/below the tower base
            soldier.startingLocationObject = spawnArea.gameObject;

            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Linear search over pending spawns, called for every occupied slot each time soldiers are
    /// counted.
    /// </summary>
    public bool isPending(Soldier soldier) {
        foreach (PendingSpawn spawn in pendingSpawns) {
            if (spawn.soldierToSpawn == soldier) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Counts occupied slots and frees those whose soldier became inactive or disabled, unless it
    /// is still pending, so calling it also cleans up dead slots. With countOnlySpecifiedType set,
    /// only names containing prefabName count; an empty prefabName matches every name.
    /// </summary>
    public int GetActiveSoldierCount(ActiveSoldierButton[] buttonArray, bool countOnlySpecifiedType = false, string prefabName = "") {
        int result = 0;
        if (buttonArray != null) {
            int count = buttonArray.Length;
            // Ground arrays are compared by reference, so only the live player or enemy ground
            // array gets the shorter limit.
            if (buttonArray == playerGroundUnitButtons || buttonArray == enemyGroundUnitButtons) {
                // This is necessary because buttonArray is being created with maxGroundUnitsPerTeam
                // NOTE: if we allow the amount to decrease, we'll need to remove extra buttons in here or something similar        
                count = groundUnitsPerTeam;
            }


            for (int i = 0; i < count; i++) {
                if (buttonArray[i].targetSoldier && !buttonArray[i].targetSoldier.isActiveAndEnabled && !isPending(buttonArray[i].targetSoldier)) {
                    buttonArray[i].AssignSoldier(null);
                }
                if (buttonArray[i].targetSoldier != null) {
                    if (countOnlySpecifiedType) {
                        if ((buttonArray[i].targetSoldier.name.Contains(prefabName))) {
                            result++;
                        }
                    } else {
                        result++;
                    }
                }
            }
        }
        return result;
    }

	/// <summary>
	/// A player settlement counts toward hasEnemyWon, other player towers toward the enemy tally,
	/// and any non-player tower, settlement or not, toward the player.
	/// </summary>
	public void RegisterKill(BattleTower tower) {
		if (tower.isSettlement && tower.isPlayer) {
			settlementsDestroyedByEnemy++;
		} else if (tower.isPlayer) {
			towersDestroyedByEnemy++;
        } else {
            towersDestroyedByPlayer++;
        }
    }

    /// <summary>
    /// Removes the dead soldier from every queue whose prefab name appears in the soldier's name,
    /// bumps the opposing side's kill counter and destroys the object.
    /// </summary>
    public void RegisterKill(Soldier soldier) {
        if (soldier.isPlayer) {
            foreach (BattleQueue queue in playerQueues) {
                if (soldier.name.Contains(queue.prefab.name)) {
                    queue.RemoveDeployedUnit();
                }
            }
			soldiersDestroyedByEnemy++;
        } else {
            foreach (BattleQueue queue in enemyQueues) {
                if (soldier.name.Contains(queue.prefab.name)) {
                    queue.RemoveDeployedUnit();
                }
            }
			soldiersDestroyedByPlayer++;
        }
        Destroy(soldier.gameObject);
    }

    /// <summary>
    /// A soldier leaving the field alive only lowers amountDeployed, so the unit can deploy again;
    /// totalAmount stays the same.
    /// </summary>
    public void ReturnToQueue(Soldier soldier) {
        if (soldier.isPlayer) {
            foreach (BattleQueue queue in playerQueues) {
                if (soldier.name.Contains(queue.prefab.name)) {
                    queue.amountDeployed--;
                }
            }
        } else {
            foreach (BattleQueue queue in enemyQueues) {
                if (soldier.name.Contains(queue.prefab.name)) {
                    queue.amountDeployed--;
                }
            }
        }
        Destroy(soldier.gameObject);
    }

    /// <summary>
    /// Removes this tower's areas from both archer lists, so no archer is mounted there again.
    /// </summary>
    public void RemoveTowerSpawnAreas(BattleTower battleTower) {
        foreach (SpawnArea area in battleTower.spawnAreas) {
            if (playerArcherSpawns != null) {
                playerArcherSpawns.Remove(area);
            }

            if (enemyArcherSpawns != null) {
                enemyArcherSpawns.Remove(area);
            }
        }
    }

    /// <summary>
    /// Investor reset: flags the next save to write empty bases and sites, reloads the default
    /// queues without resetting upgrades or bases, moves the free-view look-at point to the
    /// building at site 0, shares purchased soldier upgrades with the enemy, and reshuffles the
    /// base prefabs.
    /// </summary>
    private void DoInvestorReset() {
        doClearBuildingSites = true;

        // Upgrades and bases are left alone here, so the purchased upgrades survive to be shared
        // below.
        LoadDefaultData(false, false);

        ViewManager.instance.freeViewLookatLocation.transform.position = CapGameManager.GetActiveBuildingAtSite(0).transform.position;

        for (int i = 0; i < soldierUpgradesContainer.transform.childCount; i++) {
            SoldierUpgrade upgrade = soldierUpgradesContainer.transform.GetChild(i).GetComponent<SoldierUpgrade>();
            if (upgrade == null) {
                Debug.Log("BattleManager::DoInvestorReset upgrade item '" + soldierUpgradesContainer.transform.GetChild(i).name + "' " + i + " does not contain soldier upgrade");
                continue;
            }

            if (upgrade.isPurchased)
            {
                upgrade.ShareWithEnemy();
            }
        }

        GetComponent<BaseLoader>().RandomizeBasePrefabIndexes();
    }

    #region serialization

    /// <summary>
    /// Builds the save text in a fixed order: the attack timer line, the PLAYERS queue list, the
    /// ENEMIES list, the bases block, the sites, and finally the purchased upgrades line.
    /// Deserialize reads the lines in that order.
    /// </summary>
    string Serialize() {
        string result;

        bool clearEnemyData = false;
        // An ongoing enemy attack, or a live fight with enemy soldiers where no side has withdrawn
        // or won, saves the full duration instead of the accumulated time.
        if (isEnemyAttacking) {
            clearEnemyData = true;
        } else if (isBattleUnderway && !hasEnemyWithdrawn && !hasPlayerWon && !hasPlayerWithdrawn && enemySoldierList.Count > 0) {
            clearEnemyData = true;
        }

        if (clearEnemyData) {
            // save the attack duration after an attack is complete so after the game started, the enemy can attack normally
            result = "attackTimer-" + attackTimer.attackTimerDuration + "\n";
        } else {
            result = "attackTimer-" + attackTimer.attackTimeAccumulator + "\n";
        }

        result += BattleQueue.SerializeQueues(playerQueues, "PLAYERS");
        // For offline settlements the enemy block is taken from the opponent settlement's
        // population data instead of the current enemy queues.
        if (SettlementOutput.instance.enemyQueuesNeedPopulation) {
            result += "ENEMIES\n";

            // hack to serialize investor odds as population data for offline settlements (which is a training queue string)
            result += SettlementOutput.targetOpponentSettlement.GetEnemyPopulationData();
        } else {
            result += BattleQueue.SerializeQueues(enemyQueues, "ENEMIES");
        }

        // The cleared form is BASES, ENDLIST, SITES, ENDLIST, which Deserialize reads as empty
        // bases followed by empty site data.
        if (doClearBuildingSites) {
			result += BasesHeader + "\n";
			result += "ENDLIST\n";
			result += "SITES\n";
			result += "ENDLIST\n";
			doClearBuildingSites = false;
        } else {
			result += BasesHeader + "\n";
            result += GetComponent<BaseLoader>().Serialize() + "\n";
			result += "ENDLIST\n";
			result += BattleTowerSite.SerializeAllSites();
		}

		// When clearing, the in-app upgrade uses are wiped and no upgrades line is written, so the
		// next load finds no upgrades line after the sites.
		if (doClearUpgradeData) {
			SoldierUpgrade.ClearSavedIapUses();
			BuildingUpgrade.ClearSavedIapUses();
			doClearUpgradeData = false;
		} else {
			result += PurchaseableUpgrade.SerializePurchasedUpgrades() + "\n";
		}

        return result;
    }

	/// <summary>
	/// Empty input loads defaults. Otherwise it reads the attack timer, replaces the player queues,
	/// replaces the enemy queues, and, when parseSitesAndUpgrades is set, resets upgrades and reads
	/// bases, sites and purchased upgrades in that order. A single index walks the lines, so every
	/// section relies on the previous one leaving it in the right place.
	/// </summary>
	void Deserialize(string data, bool parseSitesAndUpgrades = true) {
		if (data == null || data == string.Empty) {
			Debug.Log("BattleManager::Deserialize - empty data string.   Loading default data.");
			LoadDefaultData();
			return;
		}

		// Blank lines are removed before the index walk starts.
		string[] lines = data.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
		
		// The timer is the text after the first '-', so "attackTimer-12.5" gives 12.5; float.Parse
		// throws on malformed text.
		string[] lineComponents = lines[0].Split(new char[]{'-'});
		attackTimer.attackTimeAccumulator = float.Parse(lineComponents[1]);
		
		// Starts past the timer line and the PLAYERS header.
		int index = 2;
		// destroy previous player queues and their buttons so we don't acumulate extra buttons when loading
		if (playerQueues != null) {
			for (int i = 0; i < playerQueues.Length; i++) {
				if (playerQueues[i] != null) {
					playerQueues[i].RemoveBattleQueueButton();
					Destroy(playerQueues[i].gameObject);
					playerQueues[i] = null;
				}
			}
			playerQueues = null;
		}
		
		// we can't destroy enemy queue buttons because the player can access them during battle
		// BattleManager.AssignEnemyQueues takes care of destroying old queue buttons outside of a battle
		playerQueues = BattleQueue.DeserializeQueues(lines, ref index);
		// Steps over the separating line before the enemy list.
		index++;
		AssignEnemyQueues(lines, ref index);

		if (parseSitesAndUpgrades) {
			ResetUpgrades(); // have to do this at the beginning otherwise it destroys some of the data coming in because it tries to reload the data again
            if (lines.Length > index) {
                // test in case we have no bases
				if (lines[index] == BasesHeader) {
					// Traced on the normal form: index moves past BASES to the data line, which is
					// not ENDLIST, so it moves to ENDLIST and then past it. On the cleared form
					// the line after BASES is ENDLIST itself, so only one step follows and the
					// index lands on SITES.
					index++;
					GetComponent<BaseLoader>().Deserialize(lines[index]);
					if (!lines[index].Contains("ENDLIST")) {
						index++;
					}
					index++;
				} else {
					// there was no base data, so load the defaults so we have baseObject set for roadbuilder
					GetComponent<BaseLoader>().LoadDefaultBases();
				}
			}

			// If the lines ran out before the bases check, the bases block is neither read nor
			// defaulted, and the site parser starts at the current index.
			BattleTowerSite.DeserializeAllSites(lines, ref index);

			// Skips the line that ends the site list, then reads the upgrades line only if there
			// is one.
			index++;
			if (lines.Length > index) {
				PurchaseableUpgrade.DeserializePurchasedUpgrades(lines[index++]);
			}
        }
    }

    /// <summary>
    /// Destroys the old enemy queue buttons and queue objects before reading the new queues, so
    /// nothing is left over between battles.
    /// </summary>
    public void AssignEnemyQueues(string[] lines, ref int index) {
        if (enemyQueues != null) {
            RemoveEnemyBattleQueueButtons();
            for (int i = 0; i < enemyQueues.Length; i++) {
                if (enemyQueues[i] != null) {
                    Destroy(enemyQueues[i].gameObject);
                    enemyQueues[i] = null;
                }
            }
        }

        enemyQueues = BattleQueue.DeserializeQueues(lines, ref index);
    }

    #endregion

    /// <summary>
    /// Resets upgrade state, drops the extra ground slots and builds the upgrade containers if they
    /// do not exist yet.
    /// </summary>
    private void ResetUpgrades() {
        PurchaseableUpgrade.Reset();
        PurchaseableUpgrade.Reset();

        groundUnitsPerTeamModifier = 0;
        InitializeUpgrades();        
    }

    /// <summary>
    /// Builds each container only once, while it is null. It loads the upgrade data into the
    /// container, attaches an in-app purchase prompt two units in front of every upgrade of the
    /// matching type and, for soldiers, adds four select buttons.
    /// </summary>
    private void InitializeUpgrades() {
        // SOLDIER UPGRADES CONTAINER
        if (soldierUpgradesContainer == null) {
            soldierUpgradesContainer = new GameObject("SoldierUpgradesContainer");
            soldierUpgradesContainer.transform.parent = CapGameManager.instance.genericOverlay.transform;
            soldierUpgradesContainer.transform.localPosition = Vector3.zero;

            PurchaseableUpgrade.LoadUpgradeData("SoldierUpgradesData", soldierUpgradeTemplate, soldierUpgradesContainer, showDebug);
			// The shared upgrade list can also hold building upgrades, so the cast keeps only
			// soldier upgrades for the soldier prompt.
			foreach (PurchaseableUpgrade upgrade in PurchaseableUpgrade.upgradeList) {
				SoldierUpgrade soldierUpgrade = upgrade as SoldierUpgrade;
				if (soldierUpgrade) {
					PurchaseItem purchase = (PurchaseItem)Instantiate(iapUpgradePrefab);
					purchase.name = "Soldier Upgrade";
					purchase.iapId = soldierIapID;
					purchase.transform.parent = soldierUpgrade.transform;
					purchase.transform.localPosition = new Vector3(0, 0, -2);
					upgrade.purchaseOverlay = purchase;
				}
			}

            // One select button per soldier index 0 to 3, at x = -2, -0.5, 1 and 2.5 relative to
            // the container, each showing that soldier's icon.
            soldierUpgradeSelectButtons = new List<ButtonIn3D>();
            for (int i = 0; i < 4; i++) {
                GameObject template = (GameObject)Resources.Load("AwardSelectButton");
                GameObject selectButton = (GameObject)Instantiate(template);
                selectButton.name = "SoldierUpgradeTypeButton" + i;
                selectButton.transform.position = soldierUpgradesContainer.transform.position + new Vector3(-2f + i * 1.5f, 3.12f, -3f);
                selectButton.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                selectButton.transform.parent = soldierUpgradesContainer.transform;

                selectButton.GetComponent<Renderer>().material.mainTexture = Soldier.GetIconTexture(i);

                selectButton.gameObject.SetActive(true);
                soldierUpgradeSelectButtons.Add(selectButton.GetComponent<ButtonIn3D>());
            }

            // Containers start hidden; the tab buttons in UpdateInput open them.
            soldierUpgradesContainer.SetActive(false);
        }


        // BUILDING UPGRADES CONTAINER
        if (buildingUpgradesContainer == null) {
            buildingUpgradesContainer = new GameObject("BuildingUpgradesContainer");
            buildingUpgradesContainer.transform.parent = CapGameManager.instance.genericOverlay.transform;
            buildingUpgradesContainer.transform.localPosition = Vector3.zero;

            PurchaseableUpgrade.LoadUpgradeData("BuildingUpgradesData", buildingUpgradeTemplate, buildingUpgradesContainer, showDebug);
			// The same list is filtered again, this time for building upgrades, which get the
			// building product id.
			foreach (PurchaseableUpgrade upgrade in PurchaseableUpgrade.upgradeList) {
				BuildingUpgrade buildingUpgrade = upgrade as BuildingUpgrade;
				if (buildingUpgrade) {
					PurchaseItem purchase = (PurchaseItem)Instantiate(iapUpgradePrefab);
					purchase.name = "Building Upgrade";
					purchase.iapId = buildingIapID;
					purchase.transform.parent = buildingUpgrade.transform;
					purchase.transform.localPosition = new Vector3(0, 0, -2);
					upgrade.purchaseOverlay = purchase;
				}
			}

            buildingUpgradesContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Optionally loads default bases and resets upgrades, then loads a built-in queue setup
    /// without sites or upgrades.
    /// </summary>
    private void LoadDefaultData(bool resetUpgrades = true, bool loadBases = true) {
        if (loadBases) {
            GetComponent<BaseLoader>().LoadDefaultBases();
        }

        if (resetUpgrades) {
            ResetUpgrades();
        }

        // Same layout Serialize writes: a zero attack timer, four player queues, and four enemy
        // queues, each list closed by ENDLIST, with no bases, sites or upgrades.
        string defaultBattleString = "attackTimer-0\nPLAYERS\nBarbarianSoldier-true-3-false-10-0\nArcherSoldier-false-0-false-10-0\nKnightSoldier-false-0-false-10-0\nWizardSoldier-false-0-false-10-0\nENDLIST\nENEMIES\nGoblinSoldier-true-3-false-10-0\nYetiGiant-true-0-false-3-0\nSwampySoldier-true-0-false-10-0\nEvilWizardSoldier-true-0-false-3-0\nENDLIST\n";

        Deserialize(defaultBattleString, false);
    }

    /// <summary>
    /// Pulls out every player soldier with the given soldier index at once; with isPlayer false
    /// nothing happens.
    /// </summary>
    public void ImmediateWithdrawSoldiersOfType(int target, bool isPlayer = true) {
        if (isPlayer)
        {
            foreach (Soldier soldier in playerSoldierList)
            {
                if (soldier.soldierIndex == target)
                    soldier.DoImmediateWithdraw();
            }
        }
    }

    #region used by UI

    /// <summary>
    /// Each unit cost twice the previous one, so summing half the current cost, then a quarter, and
    /// so on for totalAmount terms gives the spend so far. With a base of 10, three units and a
    /// modifier of 1, the current cost is 80, and 40 + 20 + 10 = 70 equals 10 + 20 + 40.
    /// </summary>
    public double GetSoldierQueueTrainingSpend(int index) {
        double totalCost = 0;
        double nextCost = GetSoldierCost(index) / 2;
        for (int i = 0; i < playerQueues[index].totalAmount; i++) {
            totalCost += nextCost;
            nextCost /= 2;
        }
        return totalCost;
    }

    /// <summary>
    /// Out of range indices return 0 instead of throwing.
    /// </summary>
    public double GetSoldierTrainingTimeRemaining(int index) {
        if (index >= playerQueues.Length) {
            return 0;
        }
        return playerQueues[index].remainingAddTime;
    }

    /// <summary>
    /// Fraction of the current training step completed, for example 3 of 12 seconds gives 0.25.
    /// </summary>
    public double GetSoldierTrainingPercentage(int index) {
        if (index >= playerQueues.Length) {
            return 0;
        }
        return playerQueues[index].elapsedAddTime / playerQueues[index].addDuration;
    }

    /// <summary>
    /// Indices past the last queue count as locked.
    /// </summary>
    public bool IsSoldierUnlocked(int index) {
        if (index >= playerQueues.Length) {
            return false;
        }
        return playerQueues[index].isUnlocked;
    }

    /// <summary>
    /// The budget is the slot cap, not the current slot count: with a cap of 20 and settings of 5
    /// and 3 it returns 12.
    /// </summary>
    public int GetAutoDeployAvailableAmount() {
        int result = 0;
        for (int i = 0; i < playerQueues.Length; i++) {
            result += playerQueues[i].autoDeployAmount;
        }
        return maxGroundUnitsPerTeam - result;
    }

    /// <summary>
    /// No range check; the index must name an existing queue.
    /// </summary>
    public int GetSoldierAutoDeploySetting(int i)
    {
        return playerQueues[i].autoDeployAmount;
    }

    /// <summary>
    /// Without the auto-deploy purchase the setting is forced to 0; otherwise it rises by one only
    /// while budget remains.
    /// </summary>
    public void IncreaseSoldierAutoDeploySetting(int i)
    {
        if (!BuildingUpgrade.IsAutoDeployPurchased(i))
        {
            playerQueues[i].autoDeployAmount = 0;
            return;
        }

        if (GetAutoDeployAvailableAmount() > 0)
        {
            playerQueues[i].autoDeployAmount++;
        }
    }

    /// <summary>
    /// Never goes below 0.
    /// </summary>
    public void DecreaseAutoSoldierDeploySetting(int i)
    {
        playerQueues[i].autoDeployAmount--;
        playerQueues[i].autoDeployAmount = Mathf.Max(playerQueues[i].autoDeployAmount, 0);
    }

    public int GetSoldierAutoTrainingSetting(int i) {
        return playerQueues[i].autoTrainLimit;
    }

    /// <summary>
    /// Clamped to maxTrainAmount, so it stays 0 until UpdateAutoTraining has seen at least one
    /// active barracks.
    /// </summary>
    public void IncreaseSoldierAutoTrainingSetting(int i) {
        playerQueues[i].autoTrainLimit++;
        playerQueues[i].autoTrainLimit = Mathf.Min(playerQueues[i].autoTrainLimit, maxTrainAmount);
    }

    /// <summary>
    /// Never goes below 1, matching the lower bound UpdateAutoTraining applies when barracks exist.
    /// </summary>
    public void DecreaseAutoSoldierTrainingSetting(int i) {
        playerQueues[i].autoTrainLimit--;
            playerQueues[i].autoTrainLimit = Mathf.Max(playerQueues[i].autoTrainLimit, 1);
    }

    /// <summary>
    /// Reports whether the queue is in turbo mode; out of range indices give false.
    /// </summary>
    public bool IsTurboTrainingSoldier(int index) {
        if (index >= playerQueues.Length) {
            return false;
        }
        return playerQueues[index].isTurboAdding;
    }

    /// <summary>
    /// Reports whether the queue is currently training a unit; out of range indices give false.
    /// </summary>
    public bool IsTrainingSoldier(int index) {
        if (index >= playerQueues.Length) {
            return false;
        }
        return playerQueues[index].isAdding;
    }

    /// <summary>
    /// Turbo applies only to a queue that is already training.
    /// </summary>
    public void TurboTrainSoldier(int index) {
        if (index >= playerQueues.Length) {
            Debug.LogError("DoTurboTrainSoldier: solider index out of range.");
            return;
        }

        if (IsTrainingSoldier(index)) {
            playerQueues[index].DoTurboAdd();
        }
    }

    /// <summary>
    /// Trains only when the player can pay the current cost, the queue is not already training and
    /// the soldier is unlocked; the cost is then deducted and a save scheduled.
    /// </summary>
    public void TrainSoldier(int index) {
        if (index >= playerQueues.Length) {
            Debug.LogError("TrainSoldier: solider index out of range.");
            return;
        }
        if (CanAffordTrainSoldier(index) && !IsTrainingSoldier(index) && IsSoldierUnlocked(index)) {
            playerQueues[index].AddUnit(false);
            CapGameManager.SpendMoney(GetSoldierCost(index));
            CapGameManager.ScheduleSave();
        }
    }

    /// <summary>
    /// Compares money with the current, doubling cost of the next unit.
    /// </summary>
    public bool CanAffordTrainSoldier(int index) {
        if (CapGameManager.money >= GetSoldierCost(index)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Cost doubles with every unit the queue holds: base 10, three units and a modifier of 0.9
    /// give 10 × 8 × 0.9 = 72.
    /// </summary>
    public double GetSoldierCost(int index) {
        if (index >= playerQueues.Length) {
            Debug.LogError("GetSoldierCost for '" + index + "' is invalid as there is no battle queue for this index!");
            return 0d;
        }
        double result = playerQueues[index].prefab.GetComponent<Soldier>().cost * System.Math.Pow(2, playerQueues[index].totalAmount);
        result *= playerModifiers.soldierCostModifierArray[index];
        return result;
    }

    public bool CanAffordBuilding(BattleTower tower) {
        if (CapGameManager.instance && CapGameManager.money >= GetBuildingCost(tower)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Cost doubles per filled site of the same type and tag: a base cost of 50 with two filled
    /// sites gives 200. A null tower logs an error and costs 0.
    /// </summary>
    public double GetBuildingCost(BattleTower tower) {
        if (tower == null) {
            Debug.LogError("GetBuildingCost sent NULL!");
            return 0;
        }

        // Strips the clone suffix from the tower's own name as a side effect, so the tower keeps
        // the shortened name afterwards.
        tower.name = tower.name.Replace("(Clone)", string.Empty);
        int count = 0;
        // When no filled sites come back the count stays 0 and the base cost applies.
        BattleTowerSite[] sites = BattleTowerSite.GetFilledSitesOfType(tower.type, tower.tag);
        
        // this should (theoretically) never happen, as GetBuildingCost should never be used when site cannot be found by tower type
        if (sites != null) {
            count = sites.Length;
        }
        
        double result = tower.cost * System.Math.Pow(2, count);
        return result;
    }

	#endregion
}
