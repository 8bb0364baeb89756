/*
 * Runs an idle business game from one scene-wide singleton. Start builds the enterprise,
 * competitor, award and building objects, and each Update waits for server time and the Kongregate
 * sign-in, loads the save once, handles overlay taps and advances every enterprise and competitor
 * by the seconds since the last frame. Money, investor counts and multipliers are static
 * properties that other classes read through the class name. ScheduleSave only sets a flag, and
 * Update then writes an encoded, newline-separated record to PlayerPrefs at most once every ten
 * seconds. Loading reads the same fields back in order and replays purchases, while investor
 * resets, imports and sign-ins reload the scene to rebuild everything.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using AltaNix;
using CodeStage.AntiCheat.ObscuredTypes;

public class CapGameManager : MonoBehaviour
{
    #region Public Vars

    /// <summary>
    /// Gates every shortcut in UpdateDebugInput; that method returns at once while this is false,
    /// so none of the test keys do anything.
    /// </summary>
    public ObscuredBool debugKeys                      = false;

    public const float OverlayItemYOffset              = 2.25f;
    /// <summary>
    /// Turns on Debug.Log tracing in many methods and is copied to each enterprise and competitor
    /// created in Start. It also decides whether statusOutput shows the rolling status history or
    /// is blanked.
    /// </summary>
    public bool showDebug                              = false;
    public bool delayIncomeAccrual                     = false;
    /// <summary>
    /// When false, SetActiveBuilding never lowers a site's model, so a site keeps its largest
    /// reached building even after its quantity drops, including to zero.
    /// </summary>
    public bool isBuildingShrinkSupported              = true;
    /// <summary>
    /// Read only when loading a save marked as all competitors defeated. True marks
    /// competitors[enterpriseCount-1] destroyed; false marks competitors[enterpriseCount-2]
    /// destroyed instead.
    /// </summary>
    public bool allowDestructionOfLastCompetitor       = false;

    /// <summary>
    /// Base PlayerPrefs key for the encoded save. userSaveKeyName appends the Kongregate user id
    /// when one applies, and Load falls back to this bare key when the user key holds nothing.
    /// </summary>
    public string saveKeyName                          = "SaveString";
    /// <summary>
    /// Written as the first line of every record. Deserialize reads it back and logs it, but the
    /// shown parsing takes the same path for every version.
    /// </summary>
    public int saveFileVersion                         = 1;

    public string gameVersion;
    public string currencySymbol                       = "$";
    public Material gameLogoMaterial;

    /// <summary>
    /// Extra components whose data follows the fixed fields. Each block is preceded by the
    /// separator line and is handed back to the objects in array order, so the order here must
    /// match between the session that saved and the one that loads.
    /// </summary>
    public SerializedObject[] loadSaveSerializeObjects;

    /// <summary>
    /// Number of CapEnterprise objects Start creates; it also sizes achievementsContainers and
    /// awardSelectButtons. Each enterprise takes exactly one record line, so a save written with a
    /// different count shifts every later field when read back.
    /// </summary>
    public int enterpriseCount;
    /// <summary>
    /// Number of Competitor objects created. UpdatePlayerBuildings reads competitors[i-1] for
    /// enterprise i and UpdateCompetitorBuildings reads competitors[i] for each competitor site, so
    /// this count has to cover both.
    /// </summary>
    public int competitorsCount;
    
    /// <summary>
    /// When false, GetKeyWithUserId never appends the user id, so every account on the machine
    /// shares the same save and flag keys.
    /// </summary>
    public bool enforceUserIdInExport                  = true;

    public GameObject savingIndictor;

    public GameObject genericOverlay;
    public GameObject loadingOverlay;   
    public GameObject lastCompetitorDefeatedOverlay;
    public GameObject justResetOverlay;

    public ButtonIn3D overlayCloseButton;

    public ButtonIn3D cashUpgradesButton;
    public ButtonIn3D investorUpgradesButton;

    public UnityEngine.UI.Scrollbar overlayScrollBar;

    public TextMesh moneyIndicator;
    public TextMesh moneyNameIndicator;

    public ButtonIn3D upgradesButton;
    public ButtonIn3D managersButton;
    public ButtonIn3D statsButton;
    public ButtonIn3D investorsButton;
    public ButtonIn3D achievementsButton;
    public ButtonIn3D storeButton;
    public ButtonIn3D settingsButton;
    public ButtonIn3D amountButton;
    public ButtonIn3D forwardDayButton;
    public TextMesh forwardDayAmountText;

    public GameObject statsContainer;
    public GameObject investorsContainer;
    public GameObject settingsContainer;
    public GameObject storeContainer;
    public GameObject startupContainer;
    public GameObject introStoryContainer;
    public GameObject exportReminder;
    public GameObject timeOfflineOverlay;
    public ParticleSystem destructionParticles;
    public ParticleSystem buildingParticles;
    /// <summary>
    /// Building model prefabs. Start clones every one under every player site, and
    /// InitializeCompetitorSites does the same under every competitor site, so a site's children
    /// follow this array's order. The level from GetBuildingIndexForSize is then used directly as a
    /// child index.
    /// </summary>
    public GameObject[] buildings;
    public GameObject[] buildingSites;
    public GameObject[] competitorSites;
    public string firstEnterpriseStatName              = "HotDogCount";
    public string lastEnterpriseStatName               = "BankCount";

    public GameObject upgradeTemplate;
    /// <summary>
    /// Filled from the UpgradesData asset. DeserializePurchasedUpgrades finds entries here by type
    /// and indexWithinType, and the upgrades overlay lists the unpurchased ones.
    /// </summary>
    List<CapGameUpgrade> upgrades;
    GameObject cashUpgradesContainer;
    GameObject investorUpgradesContainer;

    public GameObject managerTemplate;
    GameObject managersContainer;
    /// <summary>
    /// Filled from the ManagersData asset and searched by type and indexWithinType when saved
    /// purchases are replayed.
    /// </summary>
    List<BusinessManager> managers                     = new List<BusinessManager>();

    public GameObject achievementTemplate;

    /// <summary>
    /// One empty child of genericOverlay per enterprise, index-matched to enterprises and
    /// awardSelectButtons. HideOverlay and the award code index all three lists with the same i.
    /// </summary>
    public List<GameObject> achievementsContainers { get; private set; }
    public List<ButtonIn3D> awardSelectButtons { get; private set; }

    public List<CapEnterprise> enterprises { get; private set; }
    public List<Competitor> competitors { get;  private set; }

    /// <summary>
    /// Set in Awake. The static properties and helpers reach scene objects through it, so they
    /// assume this component has already woken.
    /// </summary>
    public static CapGameManager instance;
    static ViewManager viewManager;

    public static bool doNotShowTutorials              = false;
    /// <summary>
    /// Fetched with GetComponent on every read rather than cached.
    /// </summary>
    public static InvestorsOverlay investorsOverlay    { get { return instance.investorsContainer.GetComponent<InvestorsOverlay>(); } }    

    /// <summary>
    /// Static so it survives the scene reload started by DoInvestorReset. The next Start shows
    /// justResetOverlay once and clears the flag.
    /// </summary>
    private static bool showJustResetOverlay           = false;

    /// <summary>
    /// Cycles 1, 10, 50, 100 through ToggleBuyAmountPerClick, and Awake sets it back to 1 on every
    /// scene load.
    /// </summary>
    public static int buyAmountPerClick                { get; private set; }

    /// <summary>
    /// Stored with the tutorial index on one record line as tutorial|resets. DoInvestorReset
    /// increments it and ClearSavedData zeroes it.
    /// </summary>
    public static ObscuredInt numberOfInvestorResets   { get; private set; }

    /// <summary>
    /// Spendable cash. Update clamps it back to 0 if it goes negative, SpendMoney refuses any
    /// amount above it, and it is the second record line.
    /// </summary>
    public static ObscuredDouble money                 { get; private set; }
    /// <summary>
    /// Rebuilt from 1 on every frame by UpdateOverallMultiplier, based on the smallest enterprise
    /// quantity.
    /// </summary>
    public static ObscuredDouble allBusinessGlobalMultiplier { get; private set; }
    /// <summary>
    /// Starts at 1 in Awake and is multiplied by the modifier of each all-profits upgrade applied
    /// through BuyUpgrade, including upgrades replayed during loading.
    /// </summary>
    public static ObscuredDouble upgradeGlobalMultiplier { get; private set; }
    /// <summary>
    /// Set from startingBonusPerInvestor in Start, then raised by 0.01 times the modifier of each
    /// investor-modifier upgrade.
    /// </summary>
    public static ObscuredDouble bonusPerInvestor      { get; private set; }
    /// <summary>
    /// Multiplier from active investors, never below 1. For example, 100 active investors at a
    /// bonus of 0.03 give 1 + 100 × 0.03 = 4.
    /// </summary>
    public static double totalInvestorBonus            { get { return Math.Max(1, 1 + (activeInvestors * (double)bonusPerInvestor)); } }
    public ObscuredDouble startingBonusPerInvestor     = 0.03;

    /// <summary>
    /// Sum of moneyPerSecond over all enterprises. The welcome-back message uses it, and a total of
    /// 0 switches that message to the hire-managers hint.
    /// </summary>
    public static double totalMoneyPerSecond {
        get
        {
            double value = 0;
            foreach(CapEnterprise enterprise in instance.enterprises) {
                value += enterprise.moneyPerSecond;
            }
            return value;
        }
    }
    
    /// <summary>
    /// Linear estimate at the current rate: 50 per second over a 3600-second absence gives 180,000.
    /// It adds no money itself; the shown caller only puts the figure into the welcome-back text.
    /// </summary>
    public static double GetEarningsFromTimeSpan(double totalSeconds)
    {
        return totalMoneyPerSecond*totalSeconds;
    }
    
    /// <summary>
    /// AddMoney raises this together with the per-game and career totals. DoInvestorReset zeroes
    /// it, and the investor properties below derive their counts from it.
    /// </summary>
    public static double earningsSinceLastReset { get; private set; }
    public static double earningsThisGame       { get; set; }
    public static double careerEarnings         { get; private set; }
    /// <summary>
    /// Substituting investorsSinceReset shows this equals InvestorsForAmount(careerEarnings -
    /// earningsSinceLastReset), meaning the investors from money made before the last reset.
    /// Investors from the current run count here only after DoInvestorReset zeroes
    /// earningsSinceLastReset.
    /// </summary>
    public static double careerInvestors        { get { return CapUtility.InvestorsForAmount(careerEarnings) - investorsSinceReset; } }
    /// <summary>
    /// Investors the current run would add: the count for all career earnings minus the count for
    /// the earnings made up to the last reset.
    /// </summary>
    public static double investorsSinceReset    { get { return CapUtility.InvestorsForAmount(careerEarnings) - CapUtility.InvestorsForAmount(careerEarnings - earningsSinceLastReset); } }
    /// <summary>
    /// Investors earned before the last reset, minus those spent, floored at 0. This is both the
    /// pool that investor purchases draw from and the count used in totalInvestorBonus.
    /// </summary>
    public static double activeInvestors        { get { return Math.Max(0, careerInvestors - investorsSpent); } }
    /// <summary>
    /// Grows only through SpendInvestors. It is the third record line and is zeroed by
    /// ClearSavedData but not by DoInvestorReset, so spent investors stay spent across resets.
    /// </summary>
    public static double investorsSpent         { get; private set; }

    /// <summary>
    /// Largest building level over all enterprises. Because the running maximum starts at 0,
    /// enterprises with no units (level -1) still yield 0, and the property also returns 0 before
    /// the singleton or its list exists.
    /// </summary>
    public static int highestBuildingLevel
    {
        get
        {
            if (instance == null || instance.enterprises == null)
                return 0;

            int highestLevel = 0;
            for (int i=0;i<instance.enterprises.Count;i++)
            {
                int level = GetBuildingIndexForSize((int)instance.enterprises[i].quantity);
                if (level > highestLevel)
                    highestLevel = level;
            }
            return highestLevel;
        }
    }

    /// <summary>
    /// Index of the last enterprise in list order with at least one unit, or 0 when none has any. A
    /// result of 0 therefore cannot tell "only the first runs" from "none runs".
    /// </summary>
    public static int highestOperatingEnterpriseIndex
    {
        get
        {
            int highestIndex = 0;
            for (int i=0;i<instance.enterprises.Count;i++)
            {
                if ((int)instance.enterprises[i].quantity > 0)
                    highestIndex = i;
            }
            return highestIndex;
        }
    }

    /// <summary>
    /// Rolling history of the 15 most recent status lines, oldest first, shifted along by
    /// UpdateStatusArray.
    /// </summary>
    static string[] statusArray = new string[15];

    #endregion

    #region Private Vars

    /// <summary>
    /// Stored on the Tutorials component of the same GameObject and fetched on each access. It is
    /// saved as the first half of the tutorial|resets line.
    /// </summary>
    private int currentTutorial 
    { 
        get
        {
            return this.GetComponent<Tutorials>().currentTutorial;
        }

        set
        {
            this.GetComponent<Tutorials>().currentTutorial=value;
        }
    }
    
    /// <summary>
    /// False from Awake until Load finishes. Update calls Load while it is false, and the L debug
    /// key sets it back to false to reload the current save.
    /// </summary>
    public static bool isLoaded                      { get; private set; }
    /// <summary>
    /// Deserialize sets this to the saved timestamp, so the first Update's elapsed time spans the
    /// whole time away.
    /// </summary>
    private DateTime lastUpdateTime; // this is the last time the time server was checked for profit estimates
    
    float lastSaveTime                                         = -10; // seconds
    /// <summary>
    /// Update saves only when needsSave is set and more than this many real seconds have passed
    /// since the last save, so a burst of purchases produces one write.
    /// </summary>
    const float saveInterval                                   = 10; // seconds

    /// <summary>
    /// On web builds or in spoof mode, Update holds the loading overlay until Kongregate connects
    /// or the level has run this long, then carries on without the connection.
    /// </summary>
    private const float MaxKongConnectTime                     = 10f; // 10 seconds
    /// <summary>
    /// Written before each extra object's block. Deserialize strips its trailing newline before
    /// comparing it with split record lines when it looks for where blocks start and end.
    /// </summary>
    private const string seperator                             = "### SERIALIZED OBJECTS SEPERATOR ###\n";

    /// <summary>
    /// Lets InitializeCompetitorSites clone models only once, even though UpdateCompetitorBuildings
    /// calls it every frame.
    /// </summary>
    bool areCompetitorSitesInitialized                         = false;

    private static string status;
    public TextMesh statusOutput;

    /// <summary>
    /// Makes the web connection warnings in Update appear only once per scene load.
    /// </summary>
    bool hasShownKongregateMessage                             = false;

    /// <summary>
    /// The child currently shown inside genericOverlay, or null. HideOverlay deactivates it and
    /// forgets it.
    /// </summary>
    GameObject genericOverlayContents                          = null;

    /// <summary>
    /// Once true, and stored per user key in PlayerPrefs, the export reminder never appears again.
    /// </summary>
    bool hasExportReminderShown                                = false;
    /// <summary>
    /// Seconds since level load before the reminder appears: 1800 seconds is thirty minutes.
    /// </summary>
    float exportReminderTime                                   = 1800;

    /// <summary>
    /// Set by ScheduleSave and cleared by Update after it starts a save.
    /// </summary>
    bool needsSave                                             = false;
    /// <summary>
    /// Stops a second SaveThread from running while one is waiting for the end of the frame.
    /// </summary>
    bool isSaving                                              = false;
    /// <summary>
    /// Set after a load error or a failed Kongregate connection; while it is true, SaveThread
    /// writes nothing.
    /// </summary>
    bool disableSaving                                         = false;

    /// <summary>
    /// Set by Deserialize when a valid saved time and server time both exist. The next Update shows
    /// the welcome-back message once.
    /// </summary>
    bool showOfflineEarningsMessage                            = false;
    /// <summary>
    /// Written in place of index-quantity when no living target competitor remains.
    /// </summary>
    const string AllCompetitorsDefeatedString                  = "AllCompetitorsDefeated";

    public delegate void InvestorResetCallback();
    /// <summary>
    /// Invoked by DoInvestorReset after the game state is cleared and before the save and scene
    /// reload.
    /// </summary>
    public InvestorResetCallback onInvestorReset               = null;

    /// <summary>
    /// Timestamp read from the save. It stays DateTime.MinValue on a new game, and Serialize writes
    /// it instead of lastUpdateTime when server time is unavailable.
    /// </summary>
    DateTime loadedLastUpdateTime                              = DateTime.MinValue;

    /// <summary>
    /// Diagnostics built by ShowLoadingError and copied to the clipboard by either confirmation
    /// callback.
    /// </summary>
    string deserializeErrorMessage                             = String.Empty;

    public static bool isACapGameUpgradeShowing                = false;
    public static bool isUpgradesOverlayShowing                = false;
    #endregion    

    #region DEBUG & STATUS FUNCTIONS
    /////////////////////////////////////////////////////////////////
    ///  DEBUG & STATUS FUNCTIONS  //////////////////////////////////
    /////////////////////////////////////////////////////////////////
    public static void LogStatus(string message)
    {
        // Keeps only the latest message in status and pushes it into the on-screen history.
        // Writing to the console additionally needs showDebug.
        status = message;
        UpdateStatusArray();
        if (instance && instance.showDebug)
            Debug.Log(message);
    }

    private static void UpdateStatusArray()
    {
        // The newline and tab prefix make the joined array read as one indented line per message.
        string statusToAdd = "\n\t - " + status;
        // Update calls this twice per frame with the same status, so a message equal to the newest
        // entry is not added again. Otherwise every entry shifts down one place and the oldest of
        // the 15 drops off.
        if((statusArray[statusArray.Length-1]) != statusToAdd)
        {
            for(int i=0;i<(statusArray.Length-1);i++)
            {
                statusArray[i] = statusArray[i+1];
            }
            
            statusArray[statusArray.Length-1] = statusToAdd;
        }
        
        if( instance                       &&
            instance.statusOutput          )
        {
            string outputString="DEBUG OUTPUT\n";
            
            foreach (string statusLine in statusArray)
            {
                outputString+=statusLine;
            }

            // The text is blanked rather than left showing old lines when debugging is off.
            if (instance.showDebug)
            {
                instance.statusOutput.text = outputString;
            }
            else
            {
                instance.statusOutput.text = String.Empty;
            }
        }
    }
    #endregion
    
    #region MONOBEHAVIOUR METHODS

    /// <summary>
    /// Runs before any Start, so instance, the multipliers reset to 1 and buyAmountPerClick are
    /// ready before other components start. Being static, these values would otherwise carry over
    /// from the previous scene load.
    /// </summary>
    void Awake()
    {
        upgrades = new List<CapGameUpgrade>();
        instance = this;
        isLoaded = false;
        viewManager = GetComponent<ViewManager>();
        buyAmountPerClick = 1;
        allBusinessGlobalMultiplier = 1;
        upgradeGlobalMultiplier = 1;
        // A Store object registered statically takes the place of the inspector-assigned
        // container.
        if (Store.activeGameObject) storeContainer = Store.activeGameObject;
        // Stays hidden until SaveThread shows it with a fade.
        savingIndictor.SetActive(false);
    }

    /// <summary>
    /// Uses the same platform test as Start, so it removes exactly the handler Start added before
    /// this component goes away with the scene.
    /// </summary>
    void OnDestroy()
    {
        if(Application.isWebPlayer || Application.platform == RuntimePlatform.WebGLPlayer || Application.isEditor)
            Kongregate.instance.UserSignedInEvent -= OnUserSignedIn;
    }
    
    /// <summary>
    /// Builds all runtime objects before the first Update can reach Load, because Load and
    /// Deserialize fill the enterprise, competitor, upgrade and manager lists created here.
    /// </summary>
    void Start()
    {
        if(Store.activeGameObject) storeContainer = Store.activeGameObject;
        storeContainer.GetComponent<Store>().Init();

        if (Application.isWebPlayer || Application.platform == RuntimePlatform.WebGLPlayer || Application.isEditor)
            Kongregate.instance.UserSignedInEvent += OnUserSignedIn;
          
        // Read with the per-user key, so the reminder is tracked separately for each signed-in
        // account.
        hasExportReminderShown = PlayerPrefs.GetInt(GetKeyWithUserId("hasExportReminderShown")) == 1;

        // load up materials that indicate what the amount-per-click will be
        if (x1AmountMaterial == null) {
            x1AmountMaterial = Resources.Load("x1 Button") as Material;
            x10AmountMaterial = Resources.Load("x10 Button") as Material;
            x50AmountMaterial = Resources.Load("x50 Button") as Material;
            x100AmountMaterial = Resources.Load("x100 Button") as Material;
        }

        // Reset on every scene load; upgrades replayed by Deserialize then add their bonuses on
        // top of this starting value.
        bonusPerInvestor = startingBonusPerInvestor;

        lastSaveTime = -999999; // so we can save out immediately as needed
        
        enterprises = new List<CapEnterprise>();
        // Enterprise i pairs with player site i, award container i and, for i above 0, competitor
        // i-1.
        for (int i=0;i<enterpriseCount;i++)
        {
            GameObject newEnterpriseObject = new GameObject("Enterprise " + i);
            CapEnterprise newEnterprise = newEnterpriseObject.AddComponent<CapEnterprise>();
            enterprises.Add(newEnterprise);
            newEnterprise.showDebug = showDebug;
        }

        achievementsContainers = new List<GameObject>();
        awardSelectButtons = new List<ButtonIn3D>();
        // achievements containers
        for (int i=0;i<enterpriseCount;i++)
        {
            // Award containers are named from 1 but indexed from 0.
            GameObject newAchievementsObject = new GameObject("Awards " + (i+1));

            newAchievementsObject.transform.position    = genericOverlay.transform.position;

            newAchievementsObject.transform.parent      = genericOverlay.transform;
            achievementsContainers.Add(newAchievementsObject);

            GameObject buttonTemplate     = Resources.Load("AwardSelectButton") as GameObject;
            GameObject newButton          = (GameObject)GameObject.Instantiate(buttonTemplate);
            
            // Selector buttons sit in a row 1.1 units apart starting 6 units left of the overlay:
            // button 0 at -6 and button 5 at -0.5. They stay hidden until ShowAwardsContainer.
            newButton.transform.position  = genericOverlay.transform.position + new Vector3(-6f + (i * 1.1f), 4f, -2f);
            newButton.transform.parent    = genericOverlay.transform;
            newButton.SetActive(false);

            awardSelectButtons.Add(newButton.GetComponent<ButtonIn3D>());
        }
        
        competitors = new List<Competitor>();
        for (int i=0;i<competitorsCount;i++)
        {
            GameObject newCompetitorObject  = new GameObject("Competitor");
            Competitor competitor           = newCompetitorObject.AddComponent<Competitor>();
            competitors.Add(competitor);
            competitor.showDebug            = showDebug;
        }
        
        // instantiate player buildings
        foreach(GameObject site in buildingSites)
        {
            foreach (GameObject building in buildings)
            {
                // Each site gets one inactive copy of every prefab, appended in array order and
                // tagged Player throughout.
                GameObject buildingCopy     = (GameObject)GameObject.Instantiate(building);
                buildingCopy.transform.parent = site.transform;
                
                buildingCopy.transform.localPosition = Vector3.zero;
                buildingCopy.transform.localEulerAngles = Vector3.zero;
                buildingCopy.name           += "Player";
                
                Utilities.ChangeTagRecursive(buildingCopy, "Player");
                
                // turn off the building until further notice...
                buildingCopy.SetActive(false);
            }
        }
        
        // turn on the first site
        buildingSites[0].transform.GetChild(0).gameObject.SetActive(true);
        Utilities.ChangeTagRecursive(buildingSites[0].transform.GetChild(0).gameObject, "Player");

        // Upgrade and manager rows are parented under these containers inside genericOverlay, so
        // toggling a container shows or hides a whole category.
        cashUpgradesContainer = new GameObject("CashUpgradesContainer");
        cashUpgradesContainer.transform.parent = genericOverlay.transform;
        cashUpgradesContainer.transform.localPosition = Vector3.zero;

        investorUpgradesContainer     = new GameObject("InvestorUpgradesContainer");
        investorUpgradesContainer.transform.parent = genericOverlay.transform;
        investorUpgradesContainer.transform.localPosition = Vector3.zero;

        managersContainer = new GameObject("ManagersContainer");
        managersContainer.transform.parent = genericOverlay.transform;
        managersContainer.transform.localPosition = Vector3.zero;

        // Must come after the containers and award lists above are created, because HideOverlay
        // touches all of them.
        HideOverlay();

        // Waits up to 4 seconds for server time; if it never arrives, ServerTime is switched to
        // local time.
        StartCoroutine(WaitOnServerTime(4f));
        
        // show intro overlay if needed
        bool hasIntroStoryShown = PlayerPrefs.GetInt(GetKeyWithUserId("HasIntroStoryShown")) == 1;
        
        // A pending reset notice takes priority over the intro story. The intro story is marked
        // shown before it is displayed, so it appears once per user key.
        if (showJustResetOverlay)
        {
            showJustResetOverlay = false;
            if (justResetOverlay)
            {
                ShowGenericOverlay(justResetOverlay);
            }
        }
        else if (introStoryContainer && !hasIntroStoryShown)
        {
            PlayerPrefs.SetInt(GetKeyWithUserId("HasIntroStoryShown"), 1);
            ShowGenericOverlay(introStoryContainer);
        }
        else
        {
            ShowGenericOverlay(startupContainer);
        }
    }

    // NOTE: this code is for supporting the old way of doing competitor sites: having
    // child objects already part of the site.  This is old, and deprecated, as eventually
    // we may let the player chose competitors to have sites in.
    void InitializeCompetitorSites()
    {
        // Competitor copies are left untagged, unlike the Player-tagged copies Start makes, and
        // child 0 of each competitor site is switched on as its starting model.
        if(!areCompetitorSitesInitialized)
        {
            areCompetitorSitesInitialized = true;
            // instantiate buildings
            foreach(GameObject site in competitorSites)
            {
                foreach (GameObject building in buildings)
                {
                    GameObject buildingCopy     = (GameObject)GameObject.Instantiate(building);
                    buildingCopy.transform.parent = site.transform;

                    buildingCopy.transform.localPosition = Vector3.zero;
                    buildingCopy.transform.localEulerAngles = Vector3.zero;
                    buildingCopy.name           += "Competitor";

                    Utilities.ChangeTagRecursive(buildingCopy, "Untagged");

                    // turn off the building until further notice...
                    buildingCopy.SetActive(false);
                }
            }

            foreach(GameObject site in competitorSites)
            {
                site.transform.GetChild(0).gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Each Competitor loads by its list index, so this needs the list Start created.
    /// </summary>
    private void LoadCompetitorsData()
    {
        for(int i=0;i<competitors.Count;i++)
        {
            competitors[i].Load(i);

            if (showDebug)
                Debug.Log("Competitor added: " + competitors[i].ToString());
        }
    }

    /// <summary>
    /// Parses the UpgradesData text asset one upgrade per line, skipping the header and any line
    /// that CleanDataLine leaves empty. Each row instantiates upgradeTemplate and goes under the
    /// investor or cash container according to isInvestorUpgrade. Rows are appended without
    /// clearing the list, which is why AssignDefaultData calls this only while the list is empty.
    /// </summary>
    private void LoadUpgradeData()
    {
        // load the upgrade list
        string assetString = "UpgradesData";
        TextAsset myAsset = Resources.Load(assetString) as TextAsset;
        if(myAsset == null)
        {
            Debug.LogError("LoadUpgradeData unable to load file: " + assetString);
            return;
        }

        string downloadString = myAsset.text;
        // Splits on the single newline character.
        string[] lines = downloadString.Split("\n"[0]);
        
        // Line 0 is expected to be data naming, not data itself
        for (int i=0;i<lines.Length;i++)
        {
            if (i != 0)
            {
                lines[i] = CapUtility.CleanDataLine(lines[i]);

                if (lines[i] == String.Empty)
                    continue;
                
                if(showDebug)
                    Debug.Log("INSTANTIATE: LoadUpgradeData");
                
                GameObject newUpgrade = (GameObject)GameObject.Instantiate(upgradeTemplate);
                CapGameUpgrade upgradeInstance = newUpgrade.GetComponent<CapGameUpgrade>();                
                upgradeInstance.Load(lines[i]);

                if(upgradeInstance.isInvestorUpgrade)
                {
                    upgradeInstance.transform.parent = investorUpgradesContainer.transform;
                }
                else
                {
                    upgradeInstance.transform.parent = cashUpgradesContainer.transform;
                }

                upgrades.Add(upgradeInstance);
                
                if (showDebug)
                    Debug.Log("Upgrade added: " + upgradeInstance.ToString());
            }                           
        }
    }
        
    /// <summary>
    /// Uses the same row rules as LoadUpgradeData, but passes the row's line number to Load, so the
    /// first data row is 1.
    /// </summary>
    private void LoadManagersData()
    {
        if(showDebug)
            Debug.Log("RESOURCES.LOAD: ManagersData");       

        TextAsset myAsset = Resources.Load("ManagersData") as TextAsset;
        
        string downloadString = myAsset.text;
        string[] lines = downloadString.Split("\n"[0]);
        
        // Line 0 is expected to be data naming, not data itself
        for (int i=0;i<lines.Length;i++)
        {
            if (i != 0)
            {
                lines[i] = CapUtility.CleanDataLine(lines[i]);
                
                if (lines[i] == String.Empty)
                    continue;
                
                if(showDebug)
                    Debug.Log("INSTANTIATE: LoadManagersData");
                
                GameObject newManager = (GameObject)GameObject.Instantiate(managerTemplate);
                BusinessManager managerInstance = newManager.GetComponent<BusinessManager>();                
                managerInstance.Load(i, lines[i]);

                managerInstance.transform.parent = managersContainer.transform;

                managers.Add(managerInstance);
                
                if (showDebug)
                    Debug.Log("Manager added: " + managerInstance.ToString());
            }                           
        }
    }           

    /// <summary>
    /// A sign-in changes which user-keyed save applies, so the scene is reloaded and the next Load
    /// reads the new user's key. The pending save flag is dropped first.
    /// </summary>
    void OnUserSignedIn(object sender)
    {
        Kongregate.LogStatus("GameManager: new user detected.   Reloading game...");
        needsSave=false;
        Application.LoadLevel(Application.loadedLevelName);
    }
    
    void OnGUI()
    {
        if (showDebug)
        {
        }
    }

    public static float elapsedTime     { get; private set; }
    /// <summary>
    /// Order matters here. Nothing after the server-time and Kongregate waits runs until loading
    /// can start, Load runs alone in its frame, and enterprises update before the money text is
    /// built from the new balance.
    /// </summary>
    void Update()
    {
        // Negative balances are clamped to 0 every frame.
        if(money < 0)
        {
            money = 0;
        }        
        
        UpdateStatusArray();

        UpdateDebugInput();
        
        // check to see if we are exiting with the android back button
        if(Application.platform == RuntimePlatform.Android)
        {
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                // Back first closes an open overlay and only quits when none is open.
                if(genericOverlay.activeSelf)
                {
                    HideOverlay();
                }
                else
                {
                    Application.Quit();
                }
            }
           
        }
        
        // hide/unhide game for screenshots
        if (Input.GetKeyDown(KeyCode.T))
        {
            viewManager.ToggleViewMode();
        }
        
        // wait until we are done loading the server time or our loading time limit has been passed
        if(ServerTime.isConnecting)
        {
            LogStatus("CapGameManager: IsConnecting...");
            loadingOverlay.SetActive(true);
            return;
        }
        
        // check to see if we are initialized with Kongreagate before we even start loading the game...
        if(   Application.isWebPlayer                           
           || Application.platform == RuntimePlatform.WebGLPlayer
           || Kongregate.instance.spoofMode)
        {            
            if(   (!Kongregate.isKongregateConnected)      
               && (Time.timeSinceLevelLoad < MaxKongConnectTime)
               )
            {           
                loadingOverlay.SetActive(true);
                return;            
            }    
        }
        
        // Load runs in a frame of its own and returns. The first simulation step therefore happens
        // next frame, with elapsed time measured from the loaded timestamp.
        if (!isLoaded)
        {
            LogStatus("CapGameManager: Loading...");
            Load();
            return;
        } 
        else 
        {
            // The loading overlay is hidden on the first frame after a successful load, and an
            // initialized statistic is reported when connected.
            if (loadingOverlay.activeSelf)
            {     
                // mark us as initialized because we have successfully loaded a saved game at this point
                if(Kongregate.isKongregateConnected)
                    Kongregate.SubmitStatistic("initialized", 1);
                
                loadingOverlay.SetActive(false);               
            }
        }      
        
        if(   Application.isWebPlayer                           
           || Application.platform == RuntimePlatform.WebGLPlayer
           || Kongregate.instance.spoofMode)
        {           
            if(hasShownKongregateMessage == false)
            {
                hasShownKongregateMessage = true;
            
                
                if (!Kongregate.isKongregateConnected)
                {             
                    // Without a connection GetKeyWithUserId yields the bare key, so saving is
                    // switched off for this session rather than writing under it.
                    disableSaving = true;    
                    
                    viewManager.fullscreenConfirmationOverlay.ShowConfirmation("Kong Connect Failed", "Unable to connect to Kongregate.\n\nSaving will be disabled for this gaming session.  Please\nrefresh your browser page to try again.", true);
                }
                else if (Kongregate.instance.userId == 0)
                {                
                    viewManager.fullscreenConfirmationOverlay.ShowConfirmation( "Welcome Guest!", 
                                                                                "You are playing with a Kongregate guest account.\n\nIf you have a Kong account, you may be playing with old save\ngame data that can overwrite your progress.  Please login if\nyou have a Kongregate account and refresh the browser.", 
                                                                                true);                   
                }
            }
        }
        
        // Overlay, multiplier and building updates run every frame before the simulation step,
        // reading the quantities from the previous step.
        UpdateGenericOverlay();
        UpdateUpgradesOverlay();
        UpdateManagersOverlay();
        UpdateAchievmentsOverlay();
        UpdateOverallMultiplier();
        UpdateBuildings();

        // show welcome message if needed (we must do this here, since this is when
        // we know that our savegame data as well as internet network time is loaded properly...)
        if(showOfflineEarningsMessage)
        {
            if(loadedLastUpdateTime != lastUpdateTime)
                Debug.LogError("first update time != lastUpdateTime!");

            showOfflineEarningsMessage = false;

            // For example, 1 day 2 hours 3 minutes 4 seconds away reads "1 days 2 hours 3 mins and
            // 4 secs ago"; whole days come from TotalDays, the rest from the span's components.
            TimeSpan offlineTimeSpan      = ServerTime.Now - loadedLastUpdateTime;
            string playedDurationText     = (int)offlineTimeSpan.TotalDays + " days " + offlineTimeSpan.Hours + " hours " + offlineTimeSpan.Minutes + " mins and " + offlineTimeSpan.Seconds + " secs ago";
            
            string messageString          = "Last playtime:\n" + playedDurationText;
            
            // With no income rate, the credit text is replaced by the hint rather than crediting
            // 0.
            if(totalMoneyPerSecond == 0)
            {
                messageString = "Hire managers to earn\nmoney while you are away!";
            }
            else
            {
                messageString += "\n\nCrediting " + CapGameManager.instance.currencySymbol + CapUtility.NumberToNamedString(GetEarningsFromTimeSpan(offlineTimeSpan.TotalSeconds), true) + "!";
            }

            ShowTimeOfflineMessage("Welcome Back!", messageString);
        }

        // Seconds since the previous frame by server clock, plus any time queued by
        // AccelerateTime, which is consumed here. On the first frame after loading a save, the
        // span starts at the saved timestamp, so enterprises receive the whole absence in one
        // step.
        TimeSpan deltaTimeSpan = ServerTime.Now - lastUpdateTime;
        elapsedTime = (float)deltaTimeSpan.TotalSeconds + timeAccelerationAmount;
        timeAccelerationAmount = 0;
        
        // Stamped after the delta so the next frame measures only from now.
        lastUpdateTime = ServerTime.Now;
        
        if(enterprises != null)
        {
            foreach (CapEnterprise enterprise in enterprises)
            {
                enterprise.UpdateEnterprise(elapsedTime);                
            }
        }

        // update competitors simulation as well
        if(competitors != null)
        {
            foreach (Competitor competitor in competitors)
            {
                competitor.UpdateCompetitor(elapsedTime);      
            }       
        }
        
        // show money... (must be done after enterprises are updated)     
        string moneyString;
        string moneyUnitString;
        // Splits the balance into a number part and a unit-name part for the two text meshes.
        CapUtility.NumberToNamedStrings(money, out moneyString, out moneyUnitString, false);
        moneyIndicator.text = instance.currencySymbol + moneyString;
        moneyNameIndicator.text = moneyUnitString;

        // check if we need to save
        if (needsSave && ((Time.realtimeSinceStartup - lastSaveTime) > saveInterval))
        {
            Save();
            lastSaveTime = Time.realtimeSinceStartup;
            needsSave=false;
        }               
        
        UpdateStatusArray();        
    }    

    private void  UpdateBuildings()
    {
        UpdatePlayerBuildings();
        UpdateCompetitorBuildings();
    }

    /// <summary>
    /// Site i follows enterprise i only after competitor i-1 is destroyed; site 0 always follows.
    /// The level is capped at the last child, so quantities beyond the biggest model keep that
    /// model. Quantity 0 gives level -1, which shrinks the site to nothing when shrinking is
    /// allowed.
    /// </summary>
    public void UpdatePlayerBuildings()
    {
        for(int i=0;i<enterprises.Count;i++)
        {
            if((i==0) || competitors[i-1].isDestroyed) // make sure next lower competitor is defeated
            {
                // get the proper building attacked
                int buildingToUse = GetBuildingIndexForSize((int)instance.enterprises[i].quantity);            
                if(buildingToUse >= buildingSites[i].transform.childCount)
                    buildingToUse = buildingSites[i].transform.childCount-1;            
                SetActiveBuilding(buildingSites, i, buildingToUse);
            }
        }
    }   

    /// <summary>
    /// Competitors are indexed by competitor site, so there must be at least as many competitors as
    /// sites. A destroyed competitor has every model switched off; the others show the level for
    /// their quantity, capped at the last model.
    /// </summary>
    public void UpdateCompetitorBuildings()
    {
        InitializeCompetitorSites();
        for(int i=0;i<competitorSites.Length;i++)
        {
            Competitor competitor = competitors[i];
            
            // check to see if we are destroyed, if so, turn everything off
            if(competitor.isDestroyed)
                TurnOffAllBuildingsAtSite(competitorSites[i]);
            else
            {
                // turn on the proper buildings
                int buildingToUse = GetBuildingIndexForSize(instance.competitors[i].quantity);     
                if(buildingToUse >= competitorSites[i].transform.childCount)
                    buildingToUse = competitorSites[i].transform.childCount-1;                
                SetActiveBuilding(competitorSites, i, buildingToUse);               
            }           
        }
    }

    private void TurnOffAllBuildingsAtSite(GameObject site)
    {
        for(int i=0;i<site.transform.childCount;i++)
        {
            site.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stop, Clear and a time reset restart the burst from the beginning, even if a previous burst
    /// is still playing.
    /// </summary>
    public void DoDestructionParticles( int targetSite)
    {
        destructionParticles.transform.position = competitorSites[targetSite].transform.position;
        destructionParticles.Stop();
        destructionParticles.Clear();
        destructionParticles.time = 0;
        destructionParticles.Play();
    }
    
    /// <summary>
    /// Seconds queued by AccelerateTime. Update adds them to the next elapsed time and then resets
    /// this to 0.
    /// </summary>
    static int timeAccelerationAmount = 0;
    
    /// <summary>
    /// Last player site with an active model, or 0 when none has one.
    /// </summary>
    public static int GetHighestPlayerActiveSiteIndex()
    {
        int highestIndex = 0;
        for(int i=0;i<instance.buildingSites.Length;i++)
        {
            int activeBuildingIndex = GetActiveBuildingIndexAtSite(instance.buildingSites[i]);
            
            if(activeBuildingIndex >= 0)
            {
                highestIndex = i;
            }
        }
        
        return highestIndex;        
    }

    /// <summary>
    /// Compares the target level with the first active child. Equal does nothing, higher grows, and
    /// lower shrinks only when isBuildingShrinkSupported is true. With no active child the current
    /// index is -1, so any target of 0 or more counts as growth.
    /// </summary>
    void SetActiveBuilding(GameObject[] sites, int siteIndex, int targetBuildingIndex)
    {
        // get a handle to the proper game objects we need
        int currentBuildingIndex = GetActiveBuildingIndexAtSite(sites[siteIndex]);
        
        // return if the target is already active
        if( currentBuildingIndex == targetBuildingIndex)
            return;
        // grow
        if( targetBuildingIndex > currentBuildingIndex)
        {
            GrowBuilding(sites, siteIndex, targetBuildingIndex);
        }

        // shrink
        if( targetBuildingIndex < currentBuildingIndex && isBuildingShrinkSupported)
        {
            ShrinkBuilding(sites, siteIndex, targetBuildingIndex);
        }
    }

    /// <summary>
    /// Swaps the active model for the target one and hands the site index to its ColorSwitcher. The
    /// particle burst is placed at the new model's top; sites == competitorSites compares array
    /// references to tell which site list was passed in.
    /// </summary>
    void GrowBuilding(GameObject [] sites, int siteIndex, int targetIndex)
    {
        int currentBuildingIndex = GetActiveBuildingIndexAtSite(sites[siteIndex]);
        
        // turn off the currently active game object if its not the first
        if (currentBuildingIndex >= 0)
        {
            sites[siteIndex].transform.GetChild(currentBuildingIndex).gameObject.SetActive(false);
        }
        
        // turn on the new green building object for its level
        GameObject newBuilding = sites[siteIndex].transform.GetChild(targetIndex).gameObject;
        newBuilding.SetActive(true);
        
        ColorSwitcher switcher = newBuilding.GetComponent<ColorSwitcher>();
        
        if(switcher)
        {
            switcher.SwitchColor(siteIndex);
        }
        else
        {
            Debug.Log("Color switcher not found on building: " + sites[siteIndex].transform.GetChild(targetIndex).name);
        }
        
        buildingParticles.transform.position = GetBuildingTopWorldPosition(siteIndex, (sites == competitorSites));
        buildingParticles.Stop();
        buildingParticles.Clear();
        buildingParticles.time = 0;
        buildingParticles.Play();
    }

    /// <summary>
    /// Reached only when a model is active, because SetActiveBuilding calls it with the current
    /// index above the target and the target is at least -1. A target of -1 leaves the site empty.
    /// </summary>
    void ShrinkBuilding(GameObject [] sites, int siteIndex, int targetIndex)
    {
        // turn off the currently active game object
        int currentBuildingIndex = GetActiveBuildingIndexAtSite(sites[siteIndex]);
        sites[siteIndex].transform.GetChild(currentBuildingIndex).gameObject.SetActive(false);
        
        // turn on the new yellow building object for its level        
        if(targetIndex >= 0)
        {
            GameObject newBuilding = sites[siteIndex].transform.GetChild(targetIndex).gameObject;
            newBuilding.SetActive(true);
            
            ColorSwitcher switcher = newBuilding.GetComponent<ColorSwitcher>();
            
            if(switcher)
            {
                switcher.SwitchColor(siteIndex);
            }
            else
            {
                Debug.Log("ERROR: color switcher not found on building: " + sites[siteIndex].transform.GetChild(targetIndex).name);
            }  
        }

        // Sites tagged Player get no notice; other sites use competitors[siteIndex] for the notice
        // icon.
        if(sites[siteIndex].tag != "Player")
        {
            ViewManager.ShowAchievementOverlay("Competitive Pressure!", "Competition forced to downsize!", competitors[siteIndex].iconMaterial.mainTexture);
        }
        
        DoDestructionParticles(siteIndex);
    }

    #region STATIC HELPER METHODS  

    /// <summary>
    /// Matches only each site's active model, so any other object, including an inactive model,
    /// returns -1.
    /// </summary>
    public static int GetSiteIndexForBuilding(GameObject testBuilding, bool competitorBuilding = false)
    {
        GameObject[] sites = instance.buildingSites;
        if (competitorBuilding)
            sites = instance.competitorSites;

        for (int i=0;i<sites.Length;i++)
        {                    
            if(GetActiveBuildingAtSite(i, competitorBuilding) == testBuilding)
                return i;
        }

        return -1;        
    }

    // these numbers (the size to switch to the next building model)
    // we send in is the size of the player's business quantity
    static int GetBuildingIndexForSize(int quantity)
    {
        // Quantity thresholds 1, 25, 50, 100, 200 and 300 give levels 0 to 5. For example 60 gives
        // 2, 450 gives 5, and 0 or less gives -1, meaning no building.
        int index = -1;

        if(quantity > 0)
            index = 0;

        if(quantity >= 25)
            index = 1;

        if(quantity >= 50)
            index = 2;
        
        if(quantity >= 100)
            index = 3;

        if(quantity >= 200)
            index = 4;

        if(quantity >= 300)
            index = 5;

        return index;
    }    
       
    /// <summary>
    /// Returns the first active child, so if several are active only the lowest index counts.
    /// </summary>
    static int GetActiveBuildingIndexAtSite(GameObject buildingSite)
    {
        // if NULL passed in, return negative numbe to indicate NULL
        if(buildingSite == null)
            return -1;

        Transform parentTransform = buildingSite.transform;
        
        for(int index = 0; index < parentTransform.childCount ; index++)
        {
            if (parentTransform.GetChild(index).gameObject.activeSelf)
                return index;
        }
        
        // if nothing found, return negative number to indicate not active...
        return -1;
    }

    /// <summary>
    /// Returns null for an out-of-range index, a missing site or a site with no active model.
    /// </summary>
    public static GameObject GetActiveBuildingAtSite(int siteIndex, bool competitorBuilding = false)
    {
        GameObject [] sites = instance.buildingSites;
        if (competitorBuilding)
            sites = instance.competitorSites;

        // if index is out of bounds, ignore
        if(siteIndex < 0 || siteIndex >= sites.Length)
            return null;

        if(sites[siteIndex])
        {
            int currentBuildingIndex = GetActiveBuildingIndexAtSite(sites[siteIndex]);
            if(currentBuildingIndex != -1)
            {
                return sites[siteIndex].transform.GetChild(currentBuildingIndex).gameObject;
            }
        }

        return null;
    }
    
    // y position of top of building
    public static Vector3 GetBuildingTopWorldPosition( int siteIndex, bool competitorBuilding)
    {
        GameObject[] sites = instance.buildingSites;
        if (competitorBuilding)
            sites = instance.competitorSites;        
        
        // if index is out of bounds, ignore
        if(siteIndex < 0 || siteIndex >= sites.Length)
            return Vector3.zero;
        
        if(sites[siteIndex])
        {
            // Adds the active model's collider height to the site position and raises the result
            // to at least y = 2; an empty site uses a fixed 2.5 instead. For example, a site at y
            // 0 with a 1.4-high collider gives 2, and with a 6-high collider gives 6. The active
            // model needs a Collider for this to work.
            Vector3 position = sites[siteIndex].transform.position;
            
            Transform parentTransform = sites[siteIndex].transform;
            
            int index=0;
            
            for(index = 0; index < parentTransform.childCount ; index++)
            {
                if (parentTransform.GetChild(index).gameObject.activeSelf)
                    break;
            }
            
            if(index >= parentTransform.childCount)
            {
                position.y += 2.5f;
            }
            else
            {
                GameObject activeBuilding = parentTransform.GetChild(index).gameObject;
            
                position.y += activeBuilding.GetComponent<Collider>().bounds.size.y;
            
                if(position.y < 2)
                    position.y = 2;
            }

            return position;
        }
        
        return Vector3.zero; 
    }
    
    public static Vector3 GetBuildingTopScreenPosition(int siteIndex, bool competitorBuilding)
    {
        // Projects the building top through the main camera into screen pixels.
        return viewManager.mainCamera.WorldToScreenPoint(GetBuildingTopWorldPosition( siteIndex,  competitorBuilding));
    }

    // NOTE: rename this because its really finding enterprise from site, not building...
    public static CapEnterprise FindEnterpriseFromBuilding(GameObject gameObject)
    {
        if (instance != null)
        {
            if (instance.enterprises != null)
            {                
                for (int i=0;i<instance.enterprises.Count;i++)
                {
                    if(GetActiveBuildingAtSite(i) == gameObject)
                    {
                        return instance.enterprises[i];
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same lookup over competitor sites, returning the competitor with the matching index.
    /// </summary>
    public static Competitor FindCompetitorFromBuilding(GameObject gameObject)
    {
        if(instance != null)
        {
            if(instance.competitorSites != null)
            {
                for (int i=0;i<instance.competitorSites.Length;i++)
                {
                    if(GetActiveBuildingAtSite(i, true) == gameObject)
                    {
                        return instance.competitors[i];
                    }
                }
            }
        }
        
        return null;
    }

    #endregion
    #endregion
    
    #region DEBUG INPUT FUNCTIONS    
    /// <summary>
    /// A shows a test award overlay, S saves, Delete runs an investor reset and also wipes
    /// PlayerPrefs and reloads, L reloads the save, Space adds (money + 1) × 10 (for example 510
    /// when 50 is in hand), P depletes the target competitor, and X clears purchases and reloads.
    /// </summary>
    private void UpdateDebugInput()
    {
        if(!debugKeys)
            return;

        if(Input.GetKeyDown(KeyCode.A))
        {
            ViewManager.ShowAchievementOverlay("Achievement Test!", "This is only a test!", competitors[0].iconMaterial.mainTexture);
        }
            
        //DEBUG
        if(Input.GetKeyDown(KeyCode.S))
        {
            this.Save();
        }
        
        //DEBUG
        if(Input.GetKeyDown(KeyCode.Delete))
        {
            DoInvestorReset();
        }
        if(Input.GetKeyDown(KeyCode.L)) 
        {
            isLoaded = false;   // reload the current save - found to recover from death spiral!
        }

        //DEBUG 
        if( Input.GetKeyDown(KeyCode.Delete) )
        {
            PlayerPrefs.DeleteAll();
            Application.LoadLevel(Application.loadedLevelName);            
        }

        //DEBUG
        if( Input.GetKeyDown(KeyCode.Space))
        {
            AddMoney((money+1)*10);
        }


        if( Input.GetKeyDown(KeyCode.P)) 
        {
            if (CompetitorOutput.targetCompetitor)
            {
                CompetitorOutput.targetCompetitor.Deplete();
            }
        }
        
        // DEBUG 
        if(Input.GetKeyDown(KeyCode.X))
        {
            ClearAllUpgrades();
            ClearAllManagers();
            Application.LoadLevel(Application.loadedLevelName);            
        }
    }
    
    #endregion
    
    #region OVERLAY
    /////////////////////////////////////////////////////////////
    /// OVERLAY FUNCTIONS   /////////////////////////////////////
    /////////////////////////////////////////////////////////////
    ///
    public void HideUpgrades() 
    {
        isACapGameUpgradeShowing = false;
        cashUpgradesContainer.SetActive(false);
        investorUpgradesContainer.SetActive(false); 
        storeContainer.SetActive(false);
        managersContainer.SetActive(false);
    }    
    
    // upgrades is the big red Exit button
    public void ShowGenericOverlay(GameObject contents, bool showScrollBar=false, bool showMoney=false, bool isUpgradeOverlay=false)
    {
        // Everything is hidden first, so only the new contents stay active. contents may be null,
        // as the upgrade tabs pass null and then switch on their own container.
        HideOverlay();
        
        // The scroll bar value goes back to 1 so each opening starts at the same scroll position.
        overlayScrollBar.value = 1;
        
        if(genericOverlayContents!=null && genericOverlayContents.activeSelf==true)
        {
            Debug.LogError("ShowGenericOverlay: showing overlay while another still active! old: " + genericOverlayContents.name + " --- new: " + contents.name);
        }

        genericOverlay.SetActive(true);
        // Child 0 of genericOverlay is the scroll area; it and the up and down buttons follow
        // showScrollBar.
        genericOverlay.transform.GetChild(0).gameObject.SetActive(showScrollBar);
        genericOverlay.GetComponent<GenericOverlay>().upButton.gameObject.SetActive(showScrollBar);
        genericOverlay.GetComponent<GenericOverlay>().downButton.gameObject.SetActive(showScrollBar);
        genericOverlay.GetComponent<GenericOverlay>().moneyIndicator.gameObject.SetActive(showMoney);
        if(genericOverlay.GetComponent<GenericOverlay>().currencyIcon)
            genericOverlay.GetComponent<GenericOverlay>().currencyIcon.gameObject.SetActive(showMoney);
        genericOverlayContents = contents;
        if(genericOverlayContents)
        {
            genericOverlayContents.SetActive(true);
        }
        
        // The four tab buttons appear only for the upgrades overlay, and the shared flag records
        // that mode for other classes.
        managersButton.gameObject.SetActive(isUpgradeOverlay);
        storeButton.gameObject.SetActive(isUpgradeOverlay);
        cashUpgradesButton.gameObject.SetActive(isUpgradeOverlay);
        investorUpgradesButton.gameObject.SetActive(isUpgradeOverlay);
        
        isUpgradesOverlayShowing = isUpgradeOverlay;	    
    }    
    
    public void ShowGenericOverlayDelayed(GameObject contents, bool showScrollBar, bool showMoney, float delay)
    {
        // The delayed form always opens with isUpgradeOverlay false.
        StartCoroutine(ShowGenericOverlayDelayedCoroutine( contents,  showScrollBar,  showMoney,  delay));
    }

    public IEnumerator ShowGenericOverlayDelayedCoroutine(GameObject contents, bool showScrollBar, bool showMoney, float delay)
    {
        yield return new WaitForSeconds(delay);
        ShowGenericOverlay( contents,  showScrollBar,  showMoney);        
    }
    
    /// <summary>
    /// Turns off every overlay panel, container and tab button and resets the scroll bar. The award
    /// lists are indexed by enterprise count, so they must already have been built in Start.
    /// </summary>
    public void HideOverlay()
    {
        if(genericOverlayContents!=null)
        {
            genericOverlayContents.SetActive(false);
            genericOverlayContents=null;
        }
        
        if(introStoryContainer)
            introStoryContainer.SetActive(false);
        loadingOverlay.SetActive(false);
        genericOverlay.SetActive(false);
        exportReminder.SetActive(false);
        foreach(GameObject achievementstContainer in achievementsContainers)
        {
            achievementstContainer.SetActive(false);
        }
        cashUpgradesContainer.SetActive(false);
        investorUpgradesContainer.SetActive(false);
        
        statsContainer.SetActive(false);

        // turn off startup container
        startupContainer.SetActive(false);

        HideUpgrades();
        cashUpgradesButton.gameObject.SetActive(false);
        investorUpgradesButton.gameObject.SetActive(false);
        managersButton.gameObject.SetActive(false);
        storeButton.gameObject.SetActive(false);
        
        isUpgradesOverlayShowing = false;

        overlayScrollBar.value = 1;

        for (int i=0;i<enterprises.Count;i++)
        {
            achievementsContainers[i].SetActive(false);
            awardSelectButtons[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Bypasses ShowGenericOverlay: it activates the reminder directly with the scroll area hidden
    /// and stores the shown flag at once, so the reminder never repeats for this user key.
    /// </summary>
    private void UpdateExportReminder()
    {
        if (hasExportReminderShown == false && Application.isMobilePlatform == false)
        {
            if(Time.timeSinceLevelLoad > exportReminderTime)
            {
                HideOverlay();
                hasExportReminderShown = true;
                PlayerPrefs.SetInt(GetKeyWithUserId("hasExportReminderShown"), 1);
                    
                genericOverlay.SetActive(true);
                genericOverlay.transform.GetChild(0).gameObject.SetActive(false);
                exportReminder.SetActive (true);
            }
        }
    }

    /// <summary>
    /// Shows the chosen enterprise's award container with scrolling, then reveals one selector per
    /// enterprise painted with that enterprise's icon so the player can switch between them.
    /// </summary>
    void ShowAwardsContainer(int index)
    {
        HideOverlay();
        ShowGenericOverlay(achievementsContainers[index], true);
        for(int i=0;i<enterprises.Count;i++)
        {
            awardSelectButtons[i].GetComponent<Renderer>().material = enterprises[i].iconMaterial;
            awardSelectButtons[i].gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Polls every 3D button once per frame. The main buttons form one if/else chain, so at most
    /// one opens per frame and close wins. The tab buttons form a second chain that runs afterward
    /// and can replace what the first chain opened.
    /// </summary>
    void UpdateGenericOverlay()
    {
        if (amountButton.IsTapped())
        {           
            ToggleBuyAmountPerClick();
        }        
        // Child 2 of the offline overlay is its close button; children 0 and 1 are the title and
        // message set by ShowTimeOfflineMessage.
        if(timeOfflineOverlay.transform.GetChild(2).GetComponent<ButtonIn3D>().IsTapped())
        {
            timeOfflineOverlay.SetActive(false);
        }
        // The forward-day button is shown only while uses remain, and its label shows the count,
        // for example "X3".
        if (Store.fowardDayUsesAvailable <= 0)
        {
            forwardDayButton.gameObject.SetActive(false);
        } 
        else 
        {
            forwardDayButton.gameObject.SetActive(true);
            forwardDayButton.gameObject.GetComponent<MoveTo>().MoveIn();
            forwardDayAmountText.text = "X" + Store.fowardDayUsesAvailable;
        }
        if (forwardDayButton.gameObject.activeSelf && forwardDayButton.IsTapped())
        {            
            Store.UseForwardDay();
            // 86400 seconds is one day of simulated time, added to the next frame's elapsed time.
            AccelerateTime(86400);
        }
        
        for (int i = 0; i<enterprises.Count; i++)
        {
            if (awardSelectButtons[i].IsTapped())
            {
                HideOverlay();
                ShowAwardsContainer(i);
            }
        }
        
        if (overlayCloseButton.IsTapped())
        {           
            HideOverlay();
        }
        else if (upgradesButton.IsTapped())
        {            
            // The upgrades button opens on the managers tab.
            ShowGenericOverlay(null, true, true, true);            
            managersContainer.SetActive(true);
            cashUpgradesButton.gameObject.SetActive(true);
            investorUpgradesButton.gameObject.SetActive(true);
            managersButton.gameObject.SetActive(true);
            storeButton.gameObject.SetActive(true);

            isACapGameUpgradeShowing = true;
            isUpgradesOverlayShowing = true;
        }   
        
        else if (statsButton.IsTapped())
        {                
            ShowGenericOverlay(statsContainer);
        }
        
        else if (investorsButton.IsTapped())
        {
            ShowGenericOverlay(investorsContainer);            
        }

        else if(achievementsButton.IsTapped())
        {
            ShowAwardsContainer(0);
        }        
        else if (settingsButton.IsTapped())
        {
            ShowGenericOverlay(settingsContainer);
        }
        
        if (managersButton.IsTapped())
        {            
            // ShowGenericOverlay leaves isACapGameUpgradeShowing alone, but HideUpgrades clears
            // it, so each tab sets it again after hiding the other categories.
            ShowGenericOverlay(null, true, true, true); // update scroll bar based upon manager size
            isACapGameUpgradeShowing = true;
            HideUpgrades();
            isACapGameUpgradeShowing = true;
            managersContainer.SetActive(true);
        }   
        else if (storeButton.IsTapped())
        {
            ShowGenericOverlay(null, false, true, true);
            HideUpgrades();
            isACapGameUpgradeShowing = true;
            storeContainer.SetActive(true);            
        } 
        else if (cashUpgradesButton.IsTapped())
        {            
            ShowGenericOverlay(null, true, true, true);
            HideUpgrades();
            isACapGameUpgradeShowing = true;
            cashUpgradesContainer.SetActive(true);
        } 
        else if (investorUpgradesButton.IsTapped())
        {            
            ShowGenericOverlay(null, true, true, true);
            HideUpgrades();
            isACapGameUpgradeShowing = true;
            investorUpgradesContainer.SetActive(true);
        }
        
        // Checked every frame so the reminder can appear while the game is idle.
        UpdateExportReminder();
    }

    /// <summary>
    /// For the award container that is active, rebuilds the overlay's scrolling list each frame
    /// from that enterprise's achievements, zeroing each local position before adding it.
    /// </summary>
    void UpdateAchievmentsOverlay()
    {
        for (int i=0;i<enterprises.Count;i++)
        {
            if (achievementsContainers[i].activeSelf)
            {
                genericOverlay.GetComponent<GenericOverlay>().scrollingList.scrollingItems.Clear();
                int count = 0;
                for(int j=0;j<enterprises[i].achievements.Count;j++)
                {
                    enterprises[i].achievements[j].transform.localPosition = Vector3.zero;
                    genericOverlay.GetComponent<GenericOverlay>().scrollingList.scrollingItems.Add(enterprises[i].achievements[j].gameObject);
                    count++;
                }
            }
        }        
    }

    /// <summary>
    /// Rebuilt every frame while the managers tab is open. Purchased managers are deactivated and
    /// left out, so a bought manager drops from the list on the next frame.
    /// </summary>
    void UpdateManagersOverlay()
    {
        if(managersContainer.activeSelf)
        {
            genericOverlay.GetComponent<GenericOverlay>().scrollingList.scrollingItems.Clear();

            int count = 0;
            for(int i=0;i<managers.Count;i++)
            {
                // remove any purchased upgrades from the list...
                if( managers[i].isPurchased)                
                {
                    managers[i].gameObject.SetActive(false);
                    continue; 
                }

                managers[i].transform.localPosition = Vector3.zero;                
            
                genericOverlay.GetComponent<GenericOverlay>().scrollingList.scrollingItems.Add(managers[i].gameObject);
                count++;
            }
        }
    }

    /// <summary>
    /// Same per-frame rebuild for upgrades, which also hides upgrades belonging to whichever
    /// category container is not active.
    /// </summary>
    void UpdateUpgradesOverlay()
    {
        if(cashUpgradesContainer.activeSelf || investorUpgradesContainer.activeSelf)
        {
            genericOverlay.GetComponent<GenericOverlay>().scrollingList.scrollingItems.Clear();
            
            int count = 0;
            for(int i=0;i<upgrades.Count;i++)
            {
                CapGameUpgrade upgradeCandidate = upgrades[i];
                
                if(upgradeCandidate == null)
                {
                    Debug.LogError("UpdateUpgradesOverlay does not have correct upgrade type!");
                    continue;
                }
                    
                // remove any purchased upgrades from the list...
                if( upgradeCandidate.isPurchased)                
                {
                    upgradeCandidate.gameObject.SetActive(false);
                    continue; 
                }

               // remove any non matching category upgrades from the list   
               if(    cashUpgradesContainer.activeSelf
                  &&  upgradeCandidate.isInvestorUpgrade)
               {
                   upgradeCandidate.gameObject.SetActive(false);
                   continue;
               }
               
               if(    investorUpgradesContainer.activeSelf
                  &&  !upgradeCandidate.isInvestorUpgrade)
               {
                   upgradeCandidate.gameObject.SetActive(false);
                   continue;
               }
                
                // add (reactivate) and position the upgrades continuing what is left...
                upgradeCandidate.gameObject.transform.localPosition = Vector3.zero;
                
                genericOverlay.GetComponent<GenericOverlay>().scrollingList.scrollingItems.Add(upgradeCandidate.gameObject);
                count++;
            }
        }
    }
    #endregion
    
    #region upgradeALL 
    /// <summary>
    /// Recomputes from 1 every frame using the smallest quantity over all enterprises: ×2 at 25,
    /// another ×2 at 50 and ×2 per full hundred. A minimum of 230 gives 2 × 2 × 2 × 2 = 16 with
    /// milestone 200, while 40 gives 2 with milestone 25. A rise over the previous frame's value
    /// shows the milestone overlay.
    /// </summary>
    private void UpdateOverallMultiplier()
    {
        double oldValue = allBusinessGlobalMultiplier;

        // CALCULATE OVERALL MULTIPLIER
        double milestone = 0;
        allBusinessGlobalMultiplier = 1;
        
        int minimumAmount = GetMinimumEnterpriseAmount();   
        
        // calculate the overall multiplier based upon quantity...
        // PROFIT since prestige X2 to ALL BUSINESSES
        if (minimumAmount >= 25) {
            milestone = 25;
            allBusinessGlobalMultiplier *= 2;
        }
        
        // PROFIT X2 to ALL - upon new milestone
        if (minimumAmount >= 50) {
            milestone = 50;
            allBusinessGlobalMultiplier *= 2;
        }
        
        int numToCheck = minimumAmount / 100;
        for (int i = 0; i < numToCheck; i++) {
            milestone = numToCheck * 100;
            allBusinessGlobalMultiplier *= 2;
        }
        
        if(allBusinessGlobalMultiplier > oldValue)
        {
            ViewManager.ShowAchievementOverlay("" + milestone + " employees each!", "All profits doubled!", CapGameUpgrade.profitTexture);                       
        }
    }

    /// <summary>
    /// Smallest quantity, truncated to int and seeded from the first enterprise.
    /// </summary>
    int GetMinimumEnterpriseAmount()
    {
        int quantity = 0;
        
        if (enterprises != null)
        {
            quantity = (int)enterprises[0].quantity;        
            
            foreach (CapEnterprise enterprise in enterprises)
            {
                if (enterprise.quantity < quantity)
                {
                    quantity = (int)enterprise.quantity;
                }
            }
        }

        return quantity;
    }    
    #endregion

    #region MONEY AND UPGRADES

    /// <summary>
    /// Calls within one frame add up, and the next Update consumes the total.
    /// </summary>
    public static void AccelerateTime(int seconds)
    {
        // add to the elapsed time applied on the next update

        timeAccelerationAmount += seconds;
        ScheduleSave();                

    }

    /// <summary>
    /// Income added here raises the three earnings totals along with the balance. SpendMoney lowers
    /// only the balance, so the totals behind the investor counts never fall when money is spent.
    /// </summary>
    public static void AddMoney(double amount)
    {
        earningsThisGame += amount;
        earningsSinceLastReset += amount;
        careerEarnings += amount;
        money += amount;
    }
    
    /// <summary>
    /// Succeeds only when enough active investors exist; the spend raises investorsSpent, which
    /// activeInvestors subtracts.
    /// </summary>
    public static bool SpendInvestors(double amount)
    {
        if(activeInvestors >= amount)
        {
            investorsSpent += amount;
            return true;
        }
        return false;
    }
    
    public static bool SpendMoney(double amount)
    {
        if (money >= amount)
        {
            money -= amount;
            return true;
        }
        return false;
    }    

    /// <summary>
    /// With deductCost false it skips the price check and payment and only applies the effect;
    /// Deserialize uses this to replay saved purchases. An already purchased upgrade returns false,
    /// so its effect is not applied twice.
    /// </summary>
    public static bool BuyUpgrade(CapGameUpgrade upgrade, bool deductCost = true)
    {
        if(  upgrade.isPurchased)
            return false;       

        if(deductCost)
        {
            // double check checking cost
            if(upgrade.isInvestorUpgrade)
            {           
                if ( upgrade.cost > activeInvestors )
                    return false;            
                SpendInvestors(upgrade.cost);
            }
            else
            {
                if ( upgrade.cost > money )
                    return false;             
                SpendMoney(upgrade.cost);
            }            
                       
            // trigger a save at an opportune time
            ScheduleSave();
        }
        
        upgrade.SetPurchased();

        switch (upgrade.type) {
        case CapGameUpgrade.Type.Cash_EnterpriseProfits:
            instance.enterprises[upgrade.target].IncreaseUpgradeMultiplier(upgrade.modifier);
            break;
        case CapGameUpgrade.Type.Cash_AllProfits:
            upgradeGlobalMultiplier *= upgrade.modifier;
            break;
        case CapGameUpgrade.Type.Cash_InvestorModifier:
            // A modifier of 5 adds 0.05 to each investor's bonus.
            bonusPerInvestor += 0.01f*upgrade.modifier;
            break;
            
            // investor upgrades
        case CapGameUpgrade.Type.Investor_InvestorModifier:
            bonusPerInvestor += 0.01f*upgrade.modifier;
            break;
        case CapGameUpgrade.Type.Investor_AllProfits:
            upgradeGlobalMultiplier *= upgrade.modifier;
            break;
        }
        
        return true;
    }

    /// <summary>
    /// Affordability is checked before the manager is marked purchased, and payment follows.
    /// RunBusiness turns on autofill for the target enterprise, and CheaperBusiness passes the
    /// modifier to that enterprise's cost.
    /// </summary>
    public static bool BuyManager(BusinessManager manager, bool deductCost = true)
    {
        if( manager.isPurchased)
            return false;            
        
        // check if we can't afford this upgrade and abort if we can't
        if( !manager.isInvestorUpgrade  &&  deductCost  &&   (manager.cost > money)   )
            return false;   

        if( manager.isInvestorUpgrade  &&  deductCost  &&   (manager.cost > activeInvestors)   )
            return false;   

        manager.SetPurchased();
        
        if(deductCost)
        {
            // double check checking cost
            if(manager.isInvestorUpgrade)
            {
                SpendInvestors(manager.cost);
            }
            else
            {
                SpendMoney(manager.cost);
            }

            // trigger a save at an opportune time
            ScheduleSave();
        }

        switch (manager.type) {
        case BusinessManager.Type.RunBusiness:
            instance.enterprises[manager.targetEnterprise].autofill = true;
            break;
        case BusinessManager.Type.CheaperBusiness:
            instance.enterprises[manager.targetEnterprise].SetCostModifier(manager.modifier);
            break;
        default:
            break;
        }
        
        return true;
    }
    #endregion
    
    #region SAVING AND LOADING    
    /// <summary>
    /// Only sets a flag; Update performs the write once the interval allows. It does nothing before
    /// Awake has set instance.
    /// </summary>
    public static void ScheduleSave()
    {
        if(instance)
            instance.needsSave=true;
    }

    /// <summary>
    /// Copies through a temporary TextEditor whose content is set, fully selected and copied to the
    /// system clipboard.
    /// </summary>
    public static void SendStringToClipboard(string data)
    {
        // Create a temporary editor,  
        TextEditor editor = new TextEditor();
        editor.content = new GUIContent(String.Empty);
        
        // assign the text, 
        editor.content.text = data;
        
        // Copy the text to clipboard 
        editor.SelectAll(); 
        editor.Copy();        
    }

    public static void ExportToClipboard()
    {
        string exportString = String.Empty;
        exportString += instance.Serialize();
        // The result looks like "BEGIN EXPORT -<hex>- END EXPORT". Encode strips the dashes from
        // the hex, so ImportFromClipboard can split on '-' and take the middle part.
        string exportText = "BEGIN EXPORT -" + Encode(exportString) + "- END EXPORT";
        SendStringToClipboard(exportText);
        Debug.Log("EXPORT: " + exportText);
    }
    
    /// <summary>
    /// Ignores clipboard text that lacks "EXPORT". For the export form, part 1 of the dash split is
    /// the hex; with no dash at all and the default key name, the whole text is passed on.
    /// ClearSavedData then stores it under the user key and reloads, so the next Load decodes it.
    /// </summary>
    public static void ImportFromClipboard()
    {
        TextEditor editor = new TextEditor();
        editor.content = new GUIContent(String.Empty);
        
        editor.Paste();

        Debug.Log("ImportFromClipboard() " + editor.content.text);        
        
        // parse out the BEGIN and END stuff if its there
        string inputString = editor.content.text;
        if(inputString == String.Empty || !inputString.Contains("EXPORT"))
            return;

        string[] exportStrings = inputString.Split("-"[0]);
        if(instance.saveKeyName == "SaveString" && exportStrings.Length == 1)
        {
            Debug.Log("ImportFromClipboard() data: " + exportStrings[0]);
            instance.ClearSavedData(exportStrings[0]);    
        }
        else if(exportStrings.Length > 1)
        {
            Debug.Log("ImportFromClipboard() data: " + exportStrings[1]);
            instance.ClearSavedData(exportStrings[1]);
        }
        
        ScheduleSave();
    }
    
    void Save()
    {
        StartCoroutine(SaveThread());
    }
    
    /// <summary>
    /// Does nothing while a save is running or saving is disabled. Otherwise it waits for the end
    /// of the frame, encodes the full record and forces PlayerPrefs to write it out.
    /// </summary>
    IEnumerator SaveThread()
    {
        if(!isSaving && !disableSaving)
        {        
            savingIndictor.SetActive(true);
            savingIndictor.GetComponent<Fade>().ResetAndStart();
            
            isSaving=true;
            
            // wait until the end of the frame to assure all UI is refreshed...
            yield return new WaitForEndOfFrame();
            
            string saveString = Encode(Serialize());
            
            PlayerPrefs.SetString(userSaveKeyName, saveString);
            
            // force synch the save to disk to not risk any data loss
            PlayerPrefs.Save();
            
            string message = "Save() to '" + userSaveKeyName;
            Kongregate.LogStatus(message );
            Debug.Log(message + "'\n------------------\n" + saveString + "\n------------------\n");
            isSaving = false;
        }
    }

    /// <summary>
    /// Polls every 0.1 seconds of game time until server time is available or the given real-time
    /// span has passed; on timeout ServerTime is forced to local time.
    /// </summary>
    IEnumerator WaitOnServerTime( float timespanToWaitOnTimeServer )
    {
        float startTime = Time.realtimeSinceStartup;
        while ( (Time.realtimeSinceStartup - startTime) < timespanToWaitOnTimeServer &&
               !ServerTime.isServerTimeAvailable)
        {
            yield return new WaitForSeconds(0.1f);            
        }
        
        if(!ServerTime.isServerTimeAvailable)
        {
            ServerTime.forceLocalTime = true;    
        }
    }

    /// <summary>
    /// Appends the numeric user id only when enforcement is on, Kongregate is connected and the
    /// user is not a guest (id 0); "SaveString" with id 123 becomes "SaveString123". In every other
    /// case the bare key is returned.
    /// </summary>
    public string GetKeyWithUserId(string key)
    {
        if(    enforceUserIdInExport 
           &&  Kongregate.isKongregateConnected 
           &&  Kongregate.instance)
        {            
            if(Kongregate.instance.userId == 0)
            {
                return key;
            }
            
            return key + Kongregate.instance.userId;
        }
        return key;
    }
    
    public string userSaveKeyName
    {
        get
        {
            return GetKeyWithUserId(saveKeyName);
        }
    }

    #region Serialized object setup and load

    
    // This is used if no save game is loaded from server (first run of game...)
    private void AssignDefaultData()
    {
        // Every enterprise gets its data before any of them builds achievements, and the first
        // enterprise starts with one unit. Upgrade and manager rows load only if not already
        // present, and each extra serialized object receives an empty string as its default.
        CapGameManager.LogStatus("Load(): New game - no save string found");
        
        // initialize to default enterprise if none are set
        if (enterprises != null)
        {
            for (int i=0;i<enterprises.Count;i++)
            {
                enterprises[i].InitializeData(i+1);
            }
            for (int i=0;i<enterprises.Count;i++)
            {
                enterprises[i].InitializeAchievements();
            }            
            enterprises[0].SetQuantity(1);   
            
            if (upgrades.Count == 0)
                LoadUpgradeData();
            
            if (managers.Count == 0)
                LoadManagersData();            

            LoadCompetitorsData();


            if(loadSaveSerializeObjects != null)
            {
                foreach(SerializedObject obj in loadSaveSerializeObjects)
                {
                    obj.Deserialize(string.Empty);
                }
            }
                        
        }
        else
        {
            CapGameManager.LogStatus("No enterprises assigned!");
        }
    }

    /// <summary>
    /// Sets lastUpdateTime first so a new game measures its first step from now; Deserialize
    /// replaces it for a saved game. The static state of CapGameUpgrade and BusinessManager is
    /// reset before any rows load.
    /// </summary>
    private void Load() {
        lastUpdateTime = ServerTime.Now;
        CapGameUpgrade.Reset();
        BusinessManager.Reset();
        
        // attempt to load with userSaveKeyName
        string saveString = PlayerPrefs.GetString(userSaveKeyName);
        
        // load from basic save key if not found
        if (saveString == String.Empty && userSaveKeyName != saveKeyName)
        {
            CapGameManager.LogStatus("Load(): No save game found for user id at: " + userSaveKeyName + ".  Attempting default load.");            
            saveString = PlayerPrefs.GetString(saveKeyName);
        }
        
        Kongregate.LogStatus("Load() to " + userSaveKeyName);

        // setup default data or deserialize given data
        if (saveString == String.Empty)
        {
            AssignDefaultData();
        }
        else
        {
            if (showDebug)
                CapGameManager.LogStatus("Load()\n------------------\n" + saveString + "\n------------------\n");
            
            string outputString = Decode(saveString);

            // if we cant decode, report the error and use the default data
            if(outputString == String.Empty)
            {
                Debug.LogError("Load DECODE ERROR - caught exception.  Using default data.  SAVESTRING: " + saveString);
                string overwriteMessage = "Sorry! We encountered an error DECODING save game data.  To\nprevent loss of progress, saving has been disabled.  You can\nhit CANCEL below to save anyway, if you have an EXPORT file.\n";
                ShowLoadingError(saveString, null, overwriteMessage);
                AssignDefaultData();                
            }
            else
            {
                Deserialize(outputString);
            }
        }
        
        // Set even after a load error, so Update does not retry Load every frame.
        isLoaded = true;
    }

    public static string Reverse(string s)
    {
        char[] charArray = s.ToCharArray();
        Array.Reverse(charArray);
        return new string(charArray);
    }
    
    /// <summary>
    /// Reverses the text, adds 3 to every character code, hex-encodes the UTF-8 bytes without
    /// dashes, then reverses the hex string. For example "AB" becomes "BA", then "ED", then "4544",
    /// then "4454".
    /// </summary>
    static string Encode(string saveString)
    {
        string outputString = saveString;
        
        if(instance.showDebug)
            Debug.Log("Encode() start: " + outputString);
        
        //plaintext to reverse
        outputString = Reverse(outputString);
        
        // plaintext to chat
        char[] charArray = outputString.ToCharArray();        
        for (int i=0; i<charArray.Length; i++)
        {
            int val=(int)charArray[i];
            val = val + 3;
            charArray[i] = (char)val;            
        }
        outputString = new string(charArray);
        if(instance.showDebug) 
            Debug.Log("Encode() string before hex: " + outputString);
        
        // plaintext to hex
        byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(outputString);
        string hexString = BitConverter.ToString(inputBytes);
        hexString = hexString.Replace("-", ""); //clean up output a bit...
        if(instance.showDebug)
            Debug.Log("Encode() hex: " + hexString);
        
        // copy hex to output string
        outputString = hexString;
        
        outputString = Reverse(outputString);
        
        return outputString;
    }

    /// <summary>
    /// Undoes Encode: it reverses, strips spaces and line breaks, turns each hex pair into one
    /// character, subtracts 3 and reverses again, so "4454" becomes "4544", "ED", "BA" and finally
    /// "AB". A leftover single digit is logged and skipped, while a non-hex pair makes it return an
    /// empty string.
    /// </summary>
    static string Decode(string saveString)
    {
        string outputString = Reverse(saveString);

        if(instance.showDebug)
            Debug.Log("Decode() hex: " + saveString);
        
        // fix mac OSX weirdness...
        outputString = outputString.Replace(" ", string.Empty);
        outputString = outputString.Replace("\n", string.Empty);
        outputString = outputString.Replace("\r", string.Empty);
        
        // convert hex to chat...
        string newString = String.Empty;
        for (int i = 0; i < outputString.Length; i+=2) 
        {
            string hex = string.Empty;
            try
            {
                hex = outputString.Substring(i, 2);
            }
            catch(ArgumentOutOfRangeException) // should happen very rarely...
            {
                Debug.LogError("Decode: Decode had uneven hex pair " + i + " - " + outputString);
                continue;
            }
            try
            {
                newString += String.Empty + Convert.ToChar(Convert.ToUInt32(hex, 16));
            }
            catch(FormatException)
            {
                Debug.LogError("Decode: Unable to parse element " + i + " - " + hex);
                return String.Empty;
            }
        }
        
        if(instance.showDebug)
            Debug.Log("Decode() string after hex: " + newString);
        
        char[] charArray = newString.ToCharArray();        
        for (int i=0; i<charArray.Length; i++)
        {
            int val=(int)charArray[i];            
            val = val - 3;
            charArray[i] = (char)val;            
        }
        newString = new string(charArray);
        
        newString = Reverse(newString);
                
        if(instance.showDebug)
            Debug.Log("Decode() finish: " + newString);     
        
        return newString;
    }
    
    /// <summary>
    /// One field per line: version, money, investorsSpent, update time, careerEarnings,
    /// earningsSinceLastReset, tutorial|resets, one line per enterprise, purchased upgrades,
    /// purchased managers, competitor, store, then each extra object's block after a separator.
    /// Deserialize reads the fields back in exactly this order.
    /// </summary>
    string Serialize()
    {
        string payload = string.Empty;
        
        // project properties
        payload += String.Empty + saveFileVersion + "\n";
        payload += String.Empty + money + "\n";
        payload += String.Empty + investorsSpent + "\n";
        // Without server time, the stamp taken at load is written instead of the running one. On a
        // new game that stamp is still DateTime.MinValue, which Deserialize later reports as an
        // unavailable time server.
        if (ServerTime.isServerTimeAvailable) {
            payload += String.Empty + lastUpdateTime.ToString() + "\n";
        } else {
            payload += String.Empty + loadedLastUpdateTime.ToString() + "\n";
        }
        payload += String.Empty + careerEarnings + "\n";
        payload += String.Empty + earningsSinceLastReset + "\n";
        payload += String.Empty + currentTutorial + "|" + numberOfInvestorResets + "\n";
        
        foreach (CapEnterprise enterprise in enterprises)
        {
            payload += enterprise.Serialize() + "\n";
        }
        
        payload += SerializePurchasedUpgrades() + "\n";  

        payload += SerializePurchasedManagers() + "\n";

        payload += SerializeCompetitor() + "\n";

        payload += SerializeStorePurchases() + "\n";
        
        if(loadSaveSerializeObjects != null)
        {
            foreach(SerializedObject obj in loadSaveSerializeObjects)
            {
                payload += seperator;
                payload += obj.Serialize() + "\n";
            }
        }
        
        return payload;
    }

    /// <summary>
    /// First confirmation callback: copies the diagnostics and leaves saving off.
    /// </summary>
    private void PasteDeserializeDiags()
    {
        disableSaving = true;
        SendStringToClipboard(deserializeErrorMessage);
    }

    /// <summary>
    /// Second confirmation callback: copies the diagnostics and turns saving back on.
    /// </summary>
    private void PasteDeserializeDiagsSaveAnyway()
    {
        disableSaving = false;
        SendStringToClipboard(deserializeErrorMessage);
    }

    /// <summary>
    /// Disables saving, then builds diagnostics from either the exception text or a decode-failure
    /// marker, followed by the save string run through Encode. Both confirmation callbacks copy
    /// those diagnostics. Editor and web builds get copy instructions, while other platforms get a
    /// restart hint.
    /// </summary>
    private void ShowLoadingError(string saveString, Exception e, string messageString)
    {
        if(Application.isEditor || Application.isWebPlayer || Application.platform == RuntimePlatform.WebGLPlayer)
        {
            messageString += "\nClick below and error details will be put in your copy/paste\nclipboard. Please paste this information into a text file and\nmessage our developers so we can get a fix to you!  You may have\nto send two or three messages to fit the entire details text.";
        }
        else
        {
            messageString += "\nPlease try exiting/terminating the app and load again\n";
        }        

        disableSaving = true; // disable saving given we hit a decode error...
        if (e == null)
        {
            deserializeErrorMessage = "DECODING FAILURE!";
            deserializeErrorMessage += "\n\n";
        }
        else
        {
            deserializeErrorMessage = e.Message + "\n" + e.StackTrace;
            deserializeErrorMessage += "\n\n";
        }
        deserializeErrorMessage += Encode(saveString);
        
        Debug.LogError(deserializeErrorMessage);
        
        viewManager.fullscreenConfirmationOverlay.ShowConfirmation( "Error Loading Game",
                                                                   messageString,
                                                                   false,
                                                                   PasteDeserializeDiags,
                                                                   PasteDeserializeDiagsSaveAnyway);
    }
    
    /// <summary>
    /// Any exception anywhere inside is caught: the player is warned, saving is disabled and
    /// defaults are assigned over whatever had already loaded.
    /// </summary>
    private void Deserialize(string saveString)
    {
        if(saveString == String.Empty)
        {
            AssignDefaultData(); // used the default data since nothing was found
            return;
        }
        
        try
        {
            // project properties
            Debug.Log("Deserialize: total string " + saveString);
            
            string[] lines = saveString.Split("\n"[0]); 
            int i = 0;
            int currentFileVersion=1;
            // An overflowing version number falls back to 1 and steps i back, so that same line is
            // read next as money.
            try
            {
                currentFileVersion = Convert.ToInt32( lines[i++]);
            }
            catch(OverflowException e)
            {
                Debug.LogError("CapGameMAnager Deserialize overflow expection: " + e.Message);
                currentFileVersion=1;
                i--;
            }
            Debug.Log("Deserialize: Version " + currentFileVersion);                
            
            money = Convert.ToDouble( lines[i++]);
            investorsSpent = Convert.ToDouble( lines[i++]);        
            // Parsed from the DateTime.ToString text that Serialize wrote.
            loadedLastUpdateTime = DateTime.Parse( lines[i++] );
            
            DateTime UnityNoTime = DateTime.MinValue;
            int compareResult = DateTime.Compare(loadedLastUpdateTime, UnityNoTime);

            // A stored MinValue means the last session never had server time. No offline credit is
            // given because the stamp is replaced by the current time.
            if (compareResult <= 0)
            {
                loadedLastUpdateTime = ServerTime.Now;
                string offlineMessage = "Time server was unavailable last play session.\nSorry, but no offline time credit can be applied.";
                if (!(Application.isWebPlayer || Application.platform == RuntimePlatform.WebGLPlayer))
                {
                    offlineMessage += "\nBe sure network access is available when playing.";   
                }
                ShowTimeOfflineMessage("Welcome Back!", offlineMessage);
            }
            else if(!ServerTime.isServerTimeAvailable)
            {                
                loadedLastUpdateTime = ServerTime.Now;
                string overlayTitle = "Time Server Unavailable!";
                string overlayMessage = "You won't gain money offline without a\ntime server connection.  Be sure to enable\nnetworking to gain money while you are away!";
                if (Application.isWebPlayer || Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    overlayMessage = "You won't gain money offline without a\ntime server connection.  Try reloading\nthe page and check your network.  Let\nus know if the problem persists!";   
                }
                ShowTimeOfflineMessage( overlayTitle, overlayMessage );
            }
            else
            {                
                showOfflineEarningsMessage = true;
            }           
            
            
            // Update measures the first step from this stamp, which is how the time away reaches
            // the enterprises.
            lastUpdateTime = loadedLastUpdateTime;
            
            careerEarnings = Convert.ToDouble( lines[i++]);
            earningsSinceLastReset = Convert.ToDouble( lines[i++]);        
            
            // A line without '|' sets only the tutorial index and leaves numberOfInvestorResets at
            // its current value.
            string[] tutorialAndResets = lines[i++].Split('|');
            if (tutorialAndResets.Length >= 1)
            {
                currentTutorial = Convert.ToInt32(tutorialAndResets[0]);
            }
            if (tutorialAndResets.Length >= 2)
            {
                numberOfInvestorResets = Convert.ToInt32(tutorialAndResets[1]);
            }
            
            if(showDebug)
            {
                TimeSpan deltaTimeSpan = DateTime.Now - lastUpdateTime;
                float deltaTime = (float)deltaTimeSpan.TotalSeconds;
                Debug.Log("Load() - last update time: " + lastUpdateTime.ToString() + " - delta: " + deltaTime);       
            }

            // All enterprises are initialised before each reads its own line, taking one record
            // line per enterprise in list order.
            if (enterprises != null)
            {
                for (int index=0;index<enterprises.Count;index++)
                {
                    enterprises[index].InitializeData(index+1);
                }
                for (int index=0;index<enterprises.Count;index++)
                {
                    enterprises[index].InitializeAchievements();
                }
                for (int index=0;index<enterprises.Count;index++)
                {
                    enterprises[index].Deserialize(lines[i++]);
                }
            }
            else
            {
                Debug.LogError("No enterprises assigned!");
            }         
        
            // Rows load before the purchased lists so the lookups find them, and after the
            // enterprises because enterprise-profit upgrades act on those objects.
            LoadUpgradeData();        
            LoadManagersData();        
            LoadCompetitorsData();
            
            DeserializePurchasedUpgrades(lines[i++]);        

            DeserializePurchasedManagers(lines[i++]);

            // logic to assume we are going to a new world, and continue, or already have...
            if((lines.Length > i) && (lines[i] != seperator))   
            {
                DeserializeCompetitor(lines[i++]);
            }

            // Owning any unit of enterprise i means competitor i-1 was beaten, so it is marked
            // destroyed; that unlocks site i in UpdatePlayerBuildings.
            for(int enterpriseIndex=0;enterpriseIndex<enterprises.Count;++enterpriseIndex)
            {
                if(enterprises[enterpriseIndex].quantity>0)
                {
                    if(enterpriseIndex<1)
                        continue;
                    competitors[enterpriseIndex-1].SetDestroyed(); // make sure the players current competitor has been destroyed...
                }
            }
            // logic to assume we are going to a new world, and continue, or already have...
            if((lines.Length > i) && (lines[i] != seperator))   
            {
                DeserializeStorePurchases(lines[i++]);
            }                

            // Each object takes the lines after a separator up to the next separator or the end of
            // the record, with newlines restored. When the current line is not a separator, or it
            // is the last line, the object gets an empty string.
            if(loadSaveSerializeObjects != null)
            {
                // now deserialize the additional serial objects on the end...
                foreach(SerializedObject obj in loadSaveSerializeObjects)
                {
                    // extra caution needed here to check and continue - lines[i] can throw index out of bounds...
                    if(    (lines.Length > (i+1))
                       &&  lines[i].Replace("\n", String.Empty) == seperator.Replace("\n", String.Empty)
                    )
                    {
                        i++;
                        
                        string deserializeString = string.Empty;
                        
                        while(i < lines.Length  && lines[i] != seperator.Replace("\n", String.Empty))
                        {
                            deserializeString += lines[i] + "\n";
                            i++;
                        }
                        
                        obj.Deserialize(deserializeString);
                    }
                    else
                    {
                        obj.Deserialize(string.Empty);
                    }
                }
            }
            
        }
        catch (Exception e )        
        {
            Debug.LogError("Deserialize Loading ERROR - caught exception.  Using default data.  SAVESTRING: " + saveString + "\n\nDETAILS: " + e.Message + "\n" + e.StackTrace);
            
            string messageString = "Sorry! We encountered an error loading your save game data.  To\nprevent loss of progress, saving has been disabled.  You can\nhit CANCEL below to save anyway, if you have an EXPORT file.\n";
            ShowLoadingError(saveString, e, messageString);
                
            // use default data anyway - upgrades and managers loaded before the error stay, the rest of the purchases is lost...
            AssignDefaultData();               
        }
    }

    string SerializeStorePurchases()
    {
        return string.Empty + Store.forwardDaysUsed;
    }

    /// <summary>
    /// Null or empty data leaves Store.forwardDaysUsed unchanged.
    /// </summary>
    void DeserializeStorePurchases(string storePurchaseData)
    {
        if(storePurchaseData == null)
            return;

        if(storePurchaseData == String.Empty)
            return;

        Store.forwardDaysUsed = Convert.ToInt32(storePurchaseData);
    }
        
    /// <summary>
    /// Entries look like "type-index|", and the trailing empty part is skipped. Each entry is
    /// matched by type and indexWithinType and replayed through BuyUpgrade without cost. Entries
    /// with no matching upgrade are logged and skipped, so the rest still load.
    /// </summary>
    private void DeserializePurchasedUpgrades(string purchasedUpgradesString)
    {
        if (showDebug)
            Debug.Log("LoadPurchasedUpgrades: purchased upgrades - \n" + purchasedUpgradesString);

        if (purchasedUpgradesString == String.Empty)
            return;
        
        string[] purchasedUpgradesStrings = purchasedUpgradesString.Split('|');
        
        for (int i=0;i<purchasedUpgradesStrings.Length;i++)
        {
            // if we are last loop - which is " " for termination - just skip
            if (purchasedUpgradesStrings[i] != String.Empty)
            {
                string[] upgradeArray = purchasedUpgradesStrings[i].Split('-');
                CapGameUpgrade.Type type = (CapGameUpgrade.Type)Convert.ToInt32(upgradeArray[0]);
                int indexWithinType = Convert.ToInt32(upgradeArray[1]);
                
                // find upgrade
                CapGameUpgrade upgrade = upgrades.Find(delegate (CapGameUpgrade upgrade2) { return (upgrade2.type == type) && (upgrade2.indexWithinType == indexWithinType); });

                if(upgrade == null)
                {
                    Debug.LogError("LoadPurchasedUpgrade: Upgrade not found - " + purchasedUpgradesStrings[i]);
                    continue;
                }
                BuyUpgrade(upgrade, false);
            }
        }
    }
    
    /// <summary>
    /// Lists purchased upgrades in list order; types 0 and 2 with indexes 3 and 1 give "0-3|2-1|".
    /// </summary>
    public string SerializePurchasedUpgrades()
    {
        string outputString = String.Empty;
        
        // designate which upgrades id's have been purchased (these are not yet written to the server...)
        foreach (CapGameUpgrade upgrade in upgrades)
        {
            if (upgrade.isPurchased)
            {
                outputString += String.Empty + (int)upgrade.type + "-" + upgrade.indexWithinType + "|";
            }
        }
        
        return outputString;
    }

    /// <summary>
    /// Same format and replay as upgrades, through BuyManager without cost.
    /// </summary>
    private void DeserializePurchasedManagers(string purchasedManagersString)
    {
        if (showDebug)
            Debug.Log("LoadPurchasedManagers: purchased upgrades - \n" + purchasedManagersString);
        
        if (purchasedManagersString == String.Empty)
            return;
        
        string[] purchasedManagersStrings = purchasedManagersString.Split('|');
        
        for (int i=0;i<purchasedManagersStrings.Length;i++)
        {
            // if we are last loop - which is " " for termination - just skip
            if (purchasedManagersStrings[i] != String.Empty)
            {
                string[] upgradeArray = purchasedManagersStrings[i].Split('-');
                BusinessManager.Type type = (BusinessManager.Type)Convert.ToInt32(upgradeArray[0]);
                int indexWithinType = Convert.ToInt32(upgradeArray[1]);

                // find upgrade
                BusinessManager manager = managers.Find(delegate (BusinessManager manager2) { return (manager2.type == type) && (manager2.indexWithinType == indexWithinType); });
                
                if(manager == null)
                {
                    Debug.LogError("LoadPurchasedManagers: not found - " + purchasedManagersStrings[i]);
                    continue;
                }                  

                BuyManager(manager, false);
            }
        }
    }

    /// <summary>
    /// Same "type-index|" format as SerializePurchasedUpgrades, in manager list order.
    /// </summary>
    public string SerializePurchasedManagers()
    {
        string outputString = String.Empty;

        // designate which upgrades id's have been purchased (these are not yet written to the server...)
        foreach (BusinessManager manager in managers)
        {
            if (manager.isPurchased)
            {
                outputString += String.Empty + (int)manager.type + "-" + manager.indexWithinType + "|";
            }
        }

        return outputString;
    }
 
    /// <summary>
    /// Writes "index-quantity|" for a living target competitor, for example "2-140|", otherwise
    /// "AllCompetitorsDefeated|".
    /// </summary>
    public string SerializeCompetitor()
    {
        string outputString = String.Empty;
        
        // save out the target competitor if not destroyed
        if (CompetitorOutput.targetCompetitor && !CompetitorOutput.targetCompetitor.isDestroyed)
        {
            outputString += String.Empty + Competitor.targetCompetitorIndex + "-" + CompetitorOutput.targetCompetitor.quantity + "|";
        }
        else
        {
            outputString += AllCompetitorsDefeatedString + "|";
        }
        return outputString;
    }

    /// <summary>
    /// The defeated marker splits into the marker and an empty part, so Length &gt; 1 holds and the
    /// matching competitor is destroyed before returning. Otherwise each non-empty "index-quantity"
    /// part sets that competitor's population.
    /// </summary>
    public void DeserializeCompetitor(string competitorString)
    {
        if (showDebug)
            Debug.Log("DeserializeCompetitors: competitor - \n" + competitorString);
        
        if (competitorString == String.Empty)
            return;

        string[] competitorStringArray = competitorString.Split('|');
        if(competitorStringArray.Length > 1)
        {
            if(competitorStringArray[0] == AllCompetitorsDefeatedString)
            {
                if(allowDestructionOfLastCompetitor)
                {
                    competitors[enterpriseCount-1].SetDestroyed();
                }
                else
                {
                    competitors[enterpriseCount-2].SetDestroyed();
                }
                Competitor.SetTargetAllCompetitorsDefeated();
                return;
            }
		}
		
		for (int i=0;i<competitorStringArray.Length;i++)
        {
            // if we are last loop - which is " " for termination - just skip
            if (competitorStringArray[i] != String.Empty)
            {
                string[] values = competitorStringArray[i].Split('-');
                int competitorIndex = Convert.ToInt32(values[0]);
                int quantity = Convert.ToInt32(values[1]);                
                
                competitors[competitorIndex].SetPopulation(quantity);
            }
        }
    }    

    #endregion

    static void ClearAllUpgrades()
    {
        foreach (CapGameUpgrade upgrade in instance.upgrades)
        {
            upgrade.Clear();
        }
    }

    /// <summary>
    /// Also turns off autofill on every enterprise, the effect RunBusiness managers apply.
    /// </summary>
    static void ClearAllManagers()
    {
        foreach(BusinessManager manager in instance.managers)
        {
            manager.Clear();
        }

        foreach(CapEnterprise enterprise in instance.enterprises)
        {
            enterprise.autofill = false;
        }
    }

    void ResetAllEnterprises()
    {
        foreach(CapEnterprise enterprise in instance.enterprises)
        {
            enterprise. Reset();
        }
        Competitor.ResetAll();
    }

    /// <summary>
    /// Zeroes the statics, clears purchases and enterprises, and wipes every PlayerPrefs key,
    /// including the reminder and intro flags. It then stores the given text, empty by default,
    /// under the user key and reloads. With an empty string the next Load finds nothing and starts
    /// a new game.
    /// </summary>
    public void ClearSavedData(string overwriteSaveData="") {
        investorsSpent = 0;
        careerEarnings = 0;
        earningsSinceLastReset = 0;
        earningsThisGame = 0;
        money = 0;
        numberOfInvestorResets = 0;
        ClearAllUpgrades();
        ClearAllManagers();
        Competitor.ResetAll();
        ResetAllEnterprises();
        PlayerPrefs.DeleteAll();
        
        // resave the serialized import save game data so it does not get lost after restart...
        PlayerPrefs.SetString(userSaveKeyName,overwriteSaveData);
        
        Application.LoadLevel(Application.loadedLevelName);
    }
    
    /// <summary>
    /// Keeps careerEarnings and investorsSpent but zeroes earningsSinceLastReset, which moves this
    /// run's investors into careerInvestors and so into activeInvestors. Businesses return to one
    /// unit of the first enterprise and purchases and competitors are cleared. After the callback
    /// it saves, sets the static reset flag and reloads the scene.
    /// </summary>
    public static void DoInvestorReset() {
        foreach (CapEnterprise enterprise in instance.enterprises)
        {
            enterprise.SetQuantity(0);
        }
        
        instance.enterprises[0].SetQuantity(1);
        
        ClearAllUpgrades();
        
        ClearAllManagers();
        
        Competitor.ResetAll();
        
        money = 0;
        earningsSinceLastReset = 0;
        
        // bump number of resets (award investors)
        numberOfInvestorResets++;       

        if(instance.onInvestorReset != null)
        {
            instance.onInvestorReset();
        } 
        
        instance.Save();

        showJustResetOverlay = true;

        Application.LoadLevel(Application.loadedLevelName);
    }
    #endregion

    /// <summary>
    /// Static, so these survive scene reloads and Start loads them only once.
    /// </summary>
    static Material x1AmountMaterial;
    static Material x10AmountMaterial;
    static Material x50AmountMaterial;
    static Material x100AmountMaterial;
    
    /// <summary>
    /// Steps 1, 10, 50, 100 and back to 1; any other value also returns to 1. The button's material
    /// is then swapped to match the new amount.
    /// </summary>
    public void ToggleBuyAmountPerClick() {
        
        if (buyAmountPerClick == 1)
        {
            buyAmountPerClick = 10;
        }
        else if (buyAmountPerClick == 10)
        {
            buyAmountPerClick = 50;                
        }
        else if (buyAmountPerClick == 50)
        {
            buyAmountPerClick = 100;                
        }
        else
        {
            buyAmountPerClick = 1;
        }

        if (buyAmountPerClick == 1) {
            amountButton.GetComponent<Renderer>().material = x1AmountMaterial;
        } else if (buyAmountPerClick == 10) {
            amountButton.GetComponent<Renderer>().material = x10AmountMaterial;
        } else if (buyAmountPerClick == 50) {
            amountButton.GetComponent<Renderer>().material = x50AmountMaterial;
        } else if (buyAmountPerClick == 100) {
            amountButton.GetComponent<Renderer>().material = x100AmountMaterial;
        }
    }

    /// <summary>
    /// Children 0 and 1 of the offline overlay are its title and message text meshes.
    /// </summary>
    private void ShowTimeOfflineMessage(string title, string message)
    {
        timeOfflineOverlay.SetActive(true);
        timeOfflineOverlay.transform.GetChild(0).GetComponent<TextMesh>().text = title;
        timeOfflineOverlay.transform.GetChild(1).GetComponent<TextMesh>().text = message;
    }
}
