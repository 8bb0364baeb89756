/*
 * Runs a building in the battle scene through its whole life: a placement preview at a build site,
 * then purchase and build, the health meter, paid repair, and death along with its effect on which
 * side owns the surrounding base. Start loads the shared prefabs and materials once for the class
 * and gives each tower its own attack button and repair and replace indicators. Each frame, Update
 * then drives placement, the meter, the repair indicator and the attack button, in that order.
 * Base ownership is stored as a tag, "Player" or "Untagged", and TransferBaseToOtherTeam flips it.
 * Repair and death schedule a save, and Serialize and Deserialize carry health, repair and death
 * state across saves.
 */
using UnityEngine;

public class BattleTower : DamageableObject
{
    public BattleTower.Type type = BattleTower.Type.ArcherTower; 

    public SpawnArea[] spawnAreas; 
    /// <summary>
    /// Health restored per unit of CapGameManager.elapsedTime while repairing; UpdateRepair
    /// multiplies the two each frame.
    /// </summary>
    public float repairRate = 1;
    /// <summary>
    /// Multiplier on the target height in MakeIcon, where the collider height is scaled to
    /// parent.localScale.y times this value.
    /// </summary>
    public float iconScale = 1;

    ParticleSystem destructionParticles;
    /// <summary>
    /// Loaded once and shared by every tower; Start instantiates a separate copy per tower and
    /// parents it under that tower.
    /// </summary>
    static GameObject repairIndicatorPrefab;
    static GameObject replaceIndicatorPrefab;    
    static Material repairingMaterial;
    GameObject repairIndicator;
    GameObject replaceIndicator;

    /// <summary>
    /// Set by PlaceAtSite and cleared by StartBuild. While it is true, Update runs the placement
    /// preview, and existingSiteOccupant reports the tower already at the site.
    /// </summary>
    public bool isBeingPlaced = false;

    static BattleViewManager battleView;
    /// <summary>
    /// The indicator's own material, kept so UpdateRepairIndicator can switch back from
    /// repairingMaterial when it shows the repair price instead of the countdown.
    /// </summary>
    Material startingRepairMaterial;

    public bool isRepairing { get; private set; }
    public float repairDuration { get; private set; }
    public float elapsedRepairTime { get; private set; }
    public float remainingRepairTime { get { return repairDuration - elapsedRepairTime; } }

    /// <summary>
    /// Calls GetComponent on every access, so it stays null for towers that have no Settlement
    /// component.
    /// </summary>
    public Settlement settlement { get { return GetComponent<Settlement>(); } }
    public bool isSettlement { get { return (settlement != null); } }

    static GameObject attackButtonPrefab;
    ButtonIn3D attackButton;

    void Start()
    {
        // Unity adds "(Clone)" to instantiated names. Stripping it keeps names, which Serialize
        // writes first, the same as the prefab names.
        name = name.Replace("(Clone)", string.Empty);

        // Static and loaded lazily, so only the first tower to start pays for Resources.Load. If
        // the asset is missing, the tower gets no attack button.
        if (attackButtonPrefab == null)
        {
            attackButtonPrefab = Resources.Load("AttackButton") as GameObject;
        }

        if (attackButtonPrefab != null)
        {
            GameObject attackButtonObject = (GameObject)Instantiate(attackButtonPrefab);
            attackButtonObject.transform.parent = transform;
            attackButton = attackButtonObject.GetComponent<ButtonIn3D>();
            attackButtonObject.SetActive(false);
        }

        //register the Tower to the reference sites spawn areas list
        foreach (SpawnArea sa in spawnAreas)
        {
            // Each spawn area points back to this tower, so battle code can find which tower an
            // area belongs to. DoDeath later removes these areas through
            // battle.RemoveTowerSpawnAreas.
            sa.containingTower = this;
        }

        if (BattleTowerSite.sites != null)
        {
            BattleTowerSite.TurnOffAllSiteIndicators();
        }

        if (battleView == null)
        {
            battleView = FindObjectOfType<BattleViewManager>();
        }

        // The three assets are loaded together behind one null check, so repairingMaterial and
        // replaceIndicatorPrefab rely on repairIndicatorPrefab being unset only on the first call.
        if (repairIndicatorPrefab == null)
        {
            repairIndicatorPrefab = Resources.Load("RepairIndicator") as GameObject;
            repairingMaterial = (Resources.Load("RepairingMaterial") as Material);
            replaceIndicatorPrefab = Resources.Load("ReplaceIndicator") as GameObject;
        }

        repairIndicator = (GameObject)Instantiate(repairIndicatorPrefab);
        repairIndicator.transform.parent = transform;
        // Renderer.material returns this indicator's own material instance, which is saved so the
        // per-frame colour changes in UpdateRepairIndicator can be undone later.
        startingRepairMaterial = repairIndicator.GetComponent<Renderer>().material;
        repairIndicator.SetActive(false);

        replaceIndicator = (GameObject)Instantiate(replaceIndicatorPrefab);
        replaceIndicator.transform.parent = transform;
        replaceIndicator.SetActive(false);

        // Towers not owned by the player are registered with the material switcher, and player
        // towers are removed from it. TransferBaseToOtherTeam applies the same split to whole
        // bases.
        if (!isPlayer)
        {
            BattleManager.materialSwitcher.AddTargetObject(gameObject);

            //temporary: find the opponent Wizard Tower renamed with '-2' at the end - material issues?
            if ((name.Contains("izard")) && transform.parent.name.Contains("Base 2"))
            {
                Debug.LogError("MATERIAL ISSUES!!!!!");
            }
        }
        else
        {
            BattleManager.materialSwitcher.RemoveTargetObject(gameObject);
        }

        destructionParticles = GameObject.Find("DestructionParticles").GetComponent<ParticleSystem>();
        // Copies the tower's own tag onto all of its children so that child objects report the
        // same side as the tower.
        AltaNix.Utilities.ChangeTagRecursive(gameObject, tag);

        meter.SetActive(false);
    }

    void OnDestroy()
    {
        // The material switcher is tested as a Unity object, so the call is skipped once the
        // switcher has been destroyed, for example while the scene is being torn down.
        if (!isPlayer && BattleManager.materialSwitcher)
        {
            BattleManager.materialSwitcher.RemoveTargetObject(gameObject);
        }
    }

    void Update()
    {
        // Nothing runs until a game manager that exists has finished loading. In scenes with no
        // CapGameManager, the tower updates right away.
        if (CapGameManager.instance && !CapGameManager.isLoaded)
        {
            return;
        }

        // During placement the meter is hidden every frame. Once placement ends, the replace
        // indicator is switched off in case it was left showing.
        if (isBeingPlaced)
        {
            UpdateNewPlacement();
            UpdateReplaceIndicator();

            meter.SetActive(false);
        }
        else
        {
            if (replaceIndicator.activeSelf) replaceIndicator.SetActive(false);
        }

        if (isSettlement && isPlayer)
        {
            // For a player settlement, the meter appears and the enterprise output is hidden for
            // 10 seconds after the last hit. Example: a hit at time 50 shows the meter until time
            // 60, after which output returns and the meter hides. A lastDamagedTime of 0 counts as
            // never hit.
            if ((lastDamagedTime > 0) && (Time.time < (lastDamagedTime + 10f)))
            {
                if (settlement.isInitialized)
                {
                    settlement.targetEnterprise.hideOutput = true;
                }
                UpdateMeter();
            }
            else
            {
                if (settlement.isInitialized)
                {
                    settlement.targetEnterprise.hideOutput = false;
                }

                if (meter.activeSelf) meter.SetActive(false);
            }
        }
        else if (isDead)
        {
            // A dead tower is held at zero health every frame, whatever healing or damage reaches
            // it.
            healthPoints = 0;
        }
        else if(!isSettlement || settlement.isHighestActive)
        {
            UpdateMeter();
        }

        UpdateRepairIndicator();

        // The button is hidden every frame and re-shown only when the checks below pass, so it
        // never stays visible after a condition stops holding.
        attackButton.gameObject.SetActive(false);

        // Only opponent towers get the button, only in free-movement view, and never for the
        // current player target. The button sits one unit above the meter.
        if ((!isPlayer) && (ViewManager.instance.GetMode() == ViewManager.Mode.FreeMovement) && (battle.playerTarget != this))
        {
            attackButton.transform.position = meter.transform.position + new Vector3(0.0f, 1f, 00f);

            // Without a game manager, any opponent tower can be attacked before a battle starts.
            // With one, only non-settlement towers in the same base as the targeted opponent
            // settlement qualify.
            if (CapGameManager.instance == null)
            {
                if (!BattleManager.instance.isBattleUnderway)
                {
                    attackButton.gameObject.SetActive(true);
                }
            }
            else if (!isSettlement)
            {
                if ((SettlementOutput.targetOpponentSettlement != null) && (baseObject == SettlementOutput.targetOpponentSettlement.GetComponent<BattleTower>().baseObject))
                {
                    if (!BattleManager.instance.playerTarget || (gameObject != BattleManager.instance.playerTarget.gameObject))
                    {
                        attackButton.gameObject.SetActive(true);
                    }
                }
            }
        }

        // A tap sets this tower as the target if a battle is already running. Either way it
        // assembles a battle from the player's highest active site's settlement against the
        // targeted opponent settlement, with this tower as the goal.
        if (attackButton && attackButton.gameObject.activeSelf && attackButton.IsTapped())
        {
            if (battle.isBattleUnderway)
            {
                battle.SetNewPlayerTarget(this);
            }

            int siteIndex = CapGameManager.GetHighestPlayerActiveSiteIndex();
            GameObject settlementObject = CapGameManager.GetActiveBuildingAtSite(siteIndex);
            battle.AssembleForBattle(settlementObject.GetComponent<Settlement>(), SettlementOutput.targetOpponentSettlement, this);
        }
    }

    /// <summary>
    /// Returns the tower that already holds the site this tower is being previewed on. It is null
    /// when not placing, when unparented, or when the occupant is this tower. The answer follows
    /// transform.parent, so it changes as soon as the tower is moved to another site.
    /// </summary>
    BattleTower existingSiteOccupant
    {
        get
        {
            if (!isBeingPlaced) return null;
            if (transform.parent == null) return null;
            BattleTower occupant = transform.parent.GetComponent<BattleTowerSite>().occupant;
            if (occupant == this) return null;
            return occupant;
        }
    }

    void UpdateReplaceIndicator()
    {
        // The replace indicator shares the repair indicator's spot, one unit up and one unit
        // toward the camera from the meter, with its rotation reset so it stays upright whatever
        // the tower's rotation.
        replaceIndicator.transform.position = meter.transform.position + new Vector3(0, 1f, -1f);
        replaceIndicator.transform.eulerAngles = Vector3.zero;

        if (existingSiteOccupant != null)
        {
            replaceIndicator.gameObject.SetActive(true);
        }
        else
        {
            replaceIndicator.gameObject.SetActive(false);
        }
    }

    void UpdateRepairIndicator()
    {
        // Repair UI is only used when a game manager exists, so repairs are unavailable in scenes
        // without one.
        if (CapGameManager.instance == null) return;

        if (isDead && (repairIndicator.activeSelf == true))
        {
            repairIndicator.SetActive(false);
            return;
        }

        repairIndicator.transform.position = meter.transform.position + new Vector3(0, 1f, -1f);
        repairIndicator.transform.eulerAngles = Vector3.zero;
        // The indicator is hidden by default each frame. Only the repairing branch or the price
        // branch below switches it back on, so it disappears once health is full or the tower is
        // hit again.
        repairIndicator.SetActive(false);

        if (isRepairing)
        {
            // Children of the indicator are used by index: child 1 holds the countdown text and
            // child 0 the price text, which is hidden while repairing.
            EnterpriseOutput.UpdateRemainingTimeText((int)remainingRepairTime, repairIndicator.transform.GetChild(1).GetComponent<TextMesh>());
            repairIndicator.transform.GetChild(0).gameObject.SetActive(false);
            repairIndicator.GetComponent<Renderer>().material = repairingMaterial;
            repairIndicator.SetActive(true);

            // Blinks once per second: gray during the second half of each real-time second and
            // clear during the first half, using the unscaled clock so it keeps blinking while
            // game time is paused.
            if ((Time.realtimeSinceStartup % 1) >= 0.5f)
            {
                repairIndicator.GetComponent<Renderer>().material.color = Color.gray;
            }
            else
            {
                repairIndicator.GetComponent<Renderer>().material.color = Color.clear; ;
            }

            // Healing is applied from here, so a tower only heals during frames in which this
            // indicator update runs.
            UpdateRepair();
        }
        else if (isPlayer && !isSettlement && healthPoints < maxHealthPoints)
        {
            // The repair price is offered only to damaged, non-settlement player towers that have
            // gone 10 seconds without damage. It is tinted half-transparent red when money is
            // below repairCost, although a tap still calls StartRepair, which refuses the repair
            // when money is short.
            if (Time.time > (lastDamagedTime + 10f))
            {
                repairIndicator.GetComponent<Renderer>().material = startingRepairMaterial;
                repairIndicator.transform.GetChild(0).gameObject.SetActive(true);
                repairIndicator.transform.GetChild(0).GetComponent<TextMesh>().text = CapUtility.NumberToNamedString(repairCost, false);
                repairIndicator.SetActive(true);

                if (CapGameManager.money < repairCost)
                {
                    Color c = Color.red;
                    c.a = 0.5f;
                    repairIndicator.GetComponent<Renderer>().material.color = c;
                }
                else
                {
                    repairIndicator.GetComponent<Renderer>().material.color = Color.white;
                }
            }
        }

        if (repairIndicator.GetComponent<ButtonIn3D>().IsTapped(false))
        {
            StartRepair(true);
        }
    }

    /// <summary>
    /// Turns the previewed tower into a real one. It removes any tower already at the site, starts
    /// a free repair so the new tower builds up over time, and optionally restores the normal
    /// battle UI.
    /// </summary>
    public void StartBuild(bool restoreUI = true)
    {
        BattleTower existingOccupant = existingSiteOccupant;
        if (existingOccupant != null)
        {
            // Destroy takes effect only at the end of the frame, so detaching first takes the old
            // tower off the site at once and keeps it out of child scans made in the meantime.
            existingOccupant.transform.parent = null;

            if (existingOccupant.meter)
            {
                Destroy(existingOccupant.meter);
            }

            Destroy(existingOccupant.gameObject);
        }

        // Damage is applied before the free repair starts, so the repair has health left to
        // restore as the build animation. The second argument is passed as false.
        ApplyDamage((healthPoints - 1f) / 0.05f, false);
        isBeingPlaced = false;
        AltaNix.Utilities.ChangeColorRecursive(gameObject, Color.white);
        // Passing false skips the cost check and payment, because UpdateNewPlacement has already
        // charged the full building cost.
        StartRepair(false);

        if (restoreUI)
        {
            battleView.ShowUIObjects();
            battleView.SetBattleView(false, false);
        }
    }

    /// <summary>
    /// Runs each frame while placing. The overlay's child 1, or a battle starting, throws the
    /// preview away. Child 2 buys and builds. Otherwise the tower pulses and the open sites flash,
    /// and tapping one moves the preview there.
    /// </summary>
    void UpdateNewPlacement()
    {
        if (isBeingPlaced)
        {
            battleView.SetBattleView(true, true);

            if (battleView.buildConfirmationOverlay.transform.GetChild(1).GetComponent<ButtonIn3D>().IsTapped() || battle.isBattleUnderway)
            {
                if (existingSiteOccupant)
                {
                    // PlaceAtSite hid the current occupant during the preview, so cancelling shows
                    // it again before this tower is destroyed.
                    existingSiteOccupant.gameObject.SetActive(true);
                }

                battleView.buildConfirmationOverlay.SetActive(false);
                BattleTowerSite.TurnOffAllSiteIndicators();
                if (meter)
                {
                    Destroy(meter);
                }
                // Destroy is deferred, so the view and UI calls after it still run this frame. The
                // return keeps the rest of the method from touching the discarded tower.
                Destroy(gameObject);
                battleView.SetBattleView(false, false);
                battleView.ShowUIObjects();
                return;
            }
            else if (battleView.buildConfirmationOverlay.transform.GetChild(2).GetComponent<ButtonIn3D>().IsTapped())
            {
                if (existingSiteOccupant)
                {
                    existingSiteOccupant.gameObject.SetActive(false);
                    existingSiteOccupant.transform.parent = null;
                    Destroy(existingSiteOccupant.gameObject);
                }

                // The full building cost is charged here, and StartBuild then repairs without
                // charging again.
                CapGameManager.SpendMoney(BattleManager.instance.GetBuildingCost(this));
                battleView.SetBattleView(false, false);
                battleView.ShowUIObjects();
                battleView.buildConfirmationOverlay.SetActive(false);
                BattleTowerSite.TurnOffAllSiteIndicators();
                StartBuild(true);
            }
            else
            {
                Color c = Color.white;
                // Brightness pulses between 0.25 and 1 over a two-second cycle. At t=0 it is 0.25,
                // at t=1 it is 0.25+0.75*1=1, and at t=2 it is back to 0.25.
                c *= (0.25f + (0.75f * Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * Mathf.PI/2f))));
                AltaNix.Utilities.ChangeColorRecursive(gameObject, c);

                // Only open sites that match this tower's type and tag are lit up. All indicators
                // are cleared first, so sites from earlier frames that are no longer open stop
                // flashing.
                BattleTowerSite[] sites = BattleTowerSite.GetOpenSitesOfType(type, tag);
                BattleTowerSite.TurnOffAllSiteIndicators();
                foreach (BattleTowerSite site in sites)
                {
                    site.GetComponent<Flash>().enabled = true;
                    site.GetComponent<Renderer>().enabled = true;
                    site.GetComponent<Collider>().enabled = true;

                    ButtonIn3D button = site.GetComponent<ButtonIn3D>();

                    if (button.IsTapped(true))
                    {
                        PlaceAtSite(site, true, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Half the building cost, scaled by the fraction of health lost. Example: max 100, health 40
    /// and a building cost of 500 give (60/100)*500/2 = 150. A full-health tower costs 0.
    /// </summary>
    double repairCost
    {
        get
        {
            return ((maxHealthPoints - healthPoints) / maxHealthPoints) * BattleManager.instance.GetBuildingCost(this) / 2.0;
        }
    }

    /// <summary>
    /// Does nothing if a repair is already running. With deductCost, the repair starts only if
    /// money covers repairCost. A save is scheduled even when no repair starts.
    /// </summary>
    void StartRepair(bool deductCost = true)
    {
        if (!isRepairing)
        {
            if (!deductCost || (CapGameManager.money >= repairCost))
            {
                if (deductCost)
                {
                    CapGameManager.SpendMoney(repairCost);
                }

                isRepairing = true;
                // Starting a repair also revives the tower, so a dead tower can be repaired back.
                isDead = false;
            }
        }

        CapGameManager.ScheduleSave();
    }

    void UpdateRepair()
    {
        if (isRepairing)
        {
            isDead = false;
            // Example: repairRate 1 and an elapsedTime of 0.5 add 0.5 health this frame. Any
            // overshoot is clamped to max below, which ends the repair.
            healthPoints += (CapGameManager.elapsedTime * repairRate);

            if (healthPoints >= maxHealthPoints)
            {
                isRepairing = false;
                healthPoints = maxHealthPoints;

                CapGameManager.ScheduleSave();
            }
        }
    }

    /// <summary>
    /// Assumes the layout base, then site, then tower, and returns the grandparent. It is null when
    /// the tower is not parented two levels deep, for example during MakeIcon before reparenting.
    /// </summary>
    public GameObject baseObject
    {
        get
        {
            if (transform.parent && transform.parent.parent)
            {
                return transform.parent.parent.gameObject;
            }

            return null;
        }
    }

    public bool isInBase
    {
        get
        {
            return (baseObject != null);
        }
    }

    /// <summary>
    /// Runs once per death: the isDead guard turns repeat calls into no-ops until a repair or
    /// Deserialize clears it. TransferBaseToOtherTeam passes false for doBaseTransition so that
    /// killing occupants during a transfer cannot start another transfer of the same base.
    /// </summary>
    public override void DoDeath(bool doBaseTransition = true)
    {
        if (!isDead)
        {
            if (CapGameManager.instance && isPlayer)
            {
                int siteIndex = CapGameManager.GetSiteIndexForBuilding(gameObject);
                // Site index 0 is treated as the player's last settlement, so only an error is
                // logged. The death still continues.
                if (siteIndex == 0)
                {
                    Debug.LogError("Attempting to destroy players last settlement!");
                }
            }

            isDead = true;

            battle.RemoveTowerSpawnAreas(this);

            meter.SetActive(false);
            if (destructionParticles != null)
            {
                destructionParticles.transform.position = transform.position;
                // The shared particle system is moved here and fully reset before Play, so a burst
                // still running from another tower restarts from the beginning at this spot.
                destructionParticles.Stop();
                destructionParticles.Clear();
                destructionParticles.time = 0;
                destructionParticles.Play();
            }

            if (battle.isBattleUnderway && battle.playerTarget && (battle.playerTarget.gameObject == this.gameObject))
            {
                battle.DoPlayerTookTarget();
            }

            Competitor competitor = null;
            if (CapGameManager.instance)
            {
                competitor = CapGameManager.FindCompetitorFromBuilding(gameObject);
            }

            // A building tied to a competitor eliminates that competitor and retargets the next
            // one. Other deaths count as kills, and a lost player settlement hands its site back
            // to the mirrored competitor.
            if (competitor)
            {
                Debug.Log("BattleTower DoDeath: competitor found for elimination from '" + name + "' to '" + competitor.name + "'");

                if (competitor.Eliminate())
                {
                    SettlementOutput.instance.TargetNextCompetitor(true);
                    BattleManager.instance.hasEnemyRetakenSettlement = false;
                }
                else
                {
                    Debug.LogError("ERROR: DoDeath has not been able to eliminate competitor.");
                }

                if (isInBase && doBaseTransition)
                {
                    CheckForBaseTransfer(baseObject);
                }
            }
            else
            {
                battle.RegisterKill(this);

                if (isPlayer && CapGameManager.instance && (transform.parent != null))
                {
                    int siteIndex = CapGameManager.GetSiteIndexForBuilding(gameObject);
                    if (siteIndex > 0)
                    {
                        // The player site at siteIndex mirrors competitor siteIndex-1, which is
                        // restored, while the player's enterprise at this site is set to zero
                        // quantity.
                        RestoreMirroredCompetitor(siteIndex);

                        CapGameManager.instance.enterprises[siteIndex].SetQuantity(0);

                        if (battle.isBattleUnderway)
                        {
                            battle.DoEnemyTookSettlement();
                        }
                    }
                }

                Debug.Log("BattleTower DoDeath: " + name + "-" + tag);

                if (isInBase && doBaseTransition)
                {
                    CheckForBaseTransfer(baseObject);
                }

                // Non-settlement towers are destroyed when their tag differs from the base's tag,
                // which can change in CheckForBaseTransfer just above. All other towers are only
                // deactivated.
                if (baseObject && (baseObject.tag != tag) && !isSettlement)
                {
                    Destroy(gameObject);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }

            CapGameManager.ScheduleSave();
        }
    }

    void RestoreMirroredCompetitor(int siteIndex)
    {
        // Competitors and competitor sites are indexed one below the player's site index, so
        // siteIndex must be at least 1, which DoDeath checks before calling.
        CapGameManager.instance.competitors[siteIndex - 1].Restore();
        CapGameManager.instance.UpdateCompetitorBuildings();

        GameObject settlementObject = CapGameManager.GetActiveBuildingAtSite(siteIndex - 1, true);

        if (settlementObject == null)
        {
            // Falls back to the first child of the competitor site when no active building is
            // found there.
            settlementObject = CapGameManager.instance.competitorSites[siteIndex - 1].transform.GetChild(0).gameObject;
        }

        Settlement settlement = settlementObject.GetComponent<Settlement>();

        settlement.Restore();
        BattleManager.instance.hasEnemyRetakenSettlement = true;

        // If the restored settlement sits in a base that is currently tagged "Player", that base
        // is handed back to the other side.
        if ((settlement.battleTower.baseObject != null) && (settlement.battleTower.baseObject.tag == "Player"))
        {
            TransferBaseToOtherTeam(settlement.battleTower.baseObject);
        }
    }

    /// <summary>
    /// Decides a base's owner from the live, active settlements found under each of its children. A
    /// base tagged "Untagged" with no live settlements flips to the player. A base whose live
    /// settlements carry a tag other than its own flips too. A "Player" base with none stays as it
    /// is.
    /// </summary>
    public static void CheckForBaseTransfer(GameObject baseObject, bool showAchievement = true)
    {
        bool foundSettlements = false;
        string newTag = string.Empty;

        for (int i = 0; i < baseObject.transform.childCount; i++)
        {
            Settlement[] settlements = AltaNix.Utilities.FindChildrenOfType<Settlement>(baseObject.transform.GetChild(i).gameObject);

            if ((settlements != null) && (settlements.Length > 0))
            {
                foreach (Settlement settlement in settlements)
                {
                    if (settlement.isActiveAndEnabled && !settlement.GetComponent<BattleTower>().isDead)
                    {
                        if ((settlement.battleTower.isPlayer) && (newTag == "Untagged"))
                        {
                            Debug.LogError("CheckForBaseTransfer - incomatible settlements in the same base!");
                        }

                        if ((!settlement.battleTower.isPlayer) && (settlement.tag == "Player"))
                        {
                            Debug.LogError("CheckForBaseTransfer - incomatible settlements in the same base!");
                        }

                        // When several live settlements are found, the last one scanned decides
                        // newTag. The two checks above only log mixed sides.
                        newTag = settlement.tag;
                        foundSettlements = true;
                    }
                }
            }
        }

        if (!foundSettlements && (baseObject.tag == "Untagged"))
        {
            TransferBaseToOtherTeam(baseObject, showAchievement);
        }

        else if (foundSettlements && (newTag != baseObject.tag))
        {
            TransferBaseToOtherTeam(baseObject, showAchievement);
        }
    }

    /// <summary>
    /// Flips the base tag between "Untagged" and "Player" and updates the material switcher to
    /// match. It then kills and destroys each site occupant and flips each site's tag to the new
    /// side. Placement only offers open sites whose tag matches the tower's, so this hands the
    /// sites to the new owner.
    /// </summary>
    static void TransferBaseToOtherTeam(GameObject baseObject, bool showAchievement = true)
    {
        if (baseObject.tag == "Untagged")
        {
            baseObject.tag = "Player";
        }
        else
        {
            baseObject.tag = "Untagged";
        }

        if (baseObject.tag == "Player")
        {
            BattleManager.materialSwitcher.RemoveTargetObject(baseObject);
        }

        if (baseObject.tag == "Untagged")
        {
            BattleManager.materialSwitcher.AddTargetObject(baseObject);
        }

        for (int i = 0; i < baseObject.transform.childCount; i++)
        {
            BattleTowerSite site = baseObject.transform.GetChild(i).GetComponent<BattleTowerSite>();

            if (site != null)
            {
                if (site.isOccupied)
                {
                    // Passing false stops this death from running CheckForBaseTransfer on the same
                    // base while it is mid-transfer.
                    site.occupant.DoDeath(false);
                    Destroy(site.occupant.gameObject);
                }

                if (site.isPlayer)
                {
                    site.tag = "Untagged";
                }
                else
                {
                    site.tag = "Player";
                }
            }                
        }

        if (showAchievement)
        {
            if (baseObject.tag == "Player")
            {
                ViewManager.ShowAchievementOverlay("Enemy base conquered!", "You have taken building sites from the enemy!", CapGameManager.instance.gameLogoMaterial.mainTexture);
            }
            else
            {
                // The icon comes from the competitor at Competitor.targetCompetitorIndex.
                ViewManager.ShowAchievementOverlay("Base lost!", "One of your bases has been overrun by the enemy!", CapGameManager.instance.competitors[Competitor.targetCompetitorIndex].iconMaterial.mainTexture);
            }
        }
    }

    /// <summary>
    /// Reads the text asset BattleTowerData&lt;index&gt; and normalises Windows line endings. Empty
    /// lines are dropped, so the first non-empty line names the prefab to instantiate, and later
    /// lines are ignored here.
    /// </summary>
    public static BattleTower LoadInstance(int index)
    {
        TextAsset textAsset = Resources.Load("BattleTowers/BattleTowerData" + index) as TextAsset;
        string data = textAsset.text;
        data = data.Replace("\r", string.Empty);
        string[] lines = data.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        string prefabName = lines[0];

        GameObject prefab = LoadPrefab(prefabName);
        GameObject result = (GameObject)Instantiate(prefab);
        return result.GetComponent<BattleTower>();
    }

    public static GameObject LoadPrefab(string prefabName)
    {
        return Resources.Load("BattleTowers/" + prefabName) as GameObject;
    }

    /// <summary>
    /// Turns this tower into a static UI icon. It moves it to the UI layer, turns it to face the
    /// camera with a 40-degree tilt (140 degrees for player towers, 220 for others), scales it,
    /// drops its collider, parents it and disables this script so Update stops running.
    /// </summary>
    public void MakeIcon(Transform parent, bool showMeter)
    {
        name = name + "Icon"; 

        AltaNix.Utilities.ChangeLayerRecursive(gameObject, LayerMask.NameToLayer("UI"));
        meter.SetActive(showMeter);
        transform.position = parent.position;
        transform.eulerAngles = new Vector3(0, 180, 0);

        if (isPlayer)
        {
            transform.eulerAngles -= new Vector3(0, 40, 0);
        }
        else
        {
            transform.eulerAngles += new Vector3(0, 40, 0);
        }

        Bounds b = GetComponent<Collider>().bounds;
        // Example: a parent with scale y 2, iconScale 1 and a collider 4 units tall gives 2*1/4 =
        // 0.5, so the tower is halved to 2 units.
        float ySize = (parent.localScale.y * iconScale) / b.size.y;
        transform.localScale *= ySize;

        // The bounds are read again because scaling changed them. The tower is then lowered by
        // 1.25 times the gap between its collider centre and its pivot, and pushed one unit back.
        b = GetComponent<Collider>().bounds;
        float bottomY = b.center.y - transform.position.y;
        transform.position -= new Vector3(0, (bottomY * 1.25f), 1f);
        GetComponent<Collider>().enabled = false;

        // The collider is disabled before Destroy, which takes effect only at the end of the
        // frame, so the icon stops blocking raycasts at once.
        Destroy(GetComponent<Collider>());

        transform.parent = parent;

        enabled = false;
    }

    /// <summary>
    /// Moves the tower, as a preview, onto a site: it takes the site's tag, parent, rotation and
    /// position, and sets isBeingPlaced. With hideUI it opens the build confirmation overlay.
    /// </summary>
    public void PlaceAtSite(BattleTowerSite site, bool hideUI = true, bool targetWithCamera = true)
    {
        if (site.transform.childCount > 0)
        {
            Debug.Log("Placing multiple towers in one site!");
        }

        if (targetWithCamera)
        {
            ViewManager.instance.selectedLookAtTarget = site.gameObject;
        }
        // existingSiteOccupant follows transform.parent. Before reparenting it is the previous
        // site's occupant, which is shown again. After reparenting it is the new site's occupant,
        // which is hidden while the preview stands there.
        if (existingSiteOccupant != null)
        {
            existingSiteOccupant.gameObject.SetActive(true);
        }
        AltaNix.Utilities.ChangeTagRecursive(gameObject, site.tag);
        isBeingPlaced = true;

        transform.parent = site.transform;
        transform.eulerAngles = site.transform.eulerAngles;
        transform.position = site.transform.position;

        if (existingSiteOccupant != null)
        {
            existingSiteOccupant.gameObject.SetActive(false);
        }

        if (hideUI)
        {
            battleView.buildConfirmationOverlay.SetActive(true);
            battleView.HideUIObjects();
            battleView.SetBattleView(true, true);
        }
    }

    public string Serialize()
    {
        string data = string.Empty;

        name = name.Replace("(Clone)", string.Empty);

        // The format is name-health-isRepairing-elapsed-isDead, separated by '-'. Deserialize
        // reads the last four fields, so the name, '-' in it too, is skipped. A negative number
        // would shift the fields.
        data =
            name + "-" +
            healthPoints + "-" +
            isRepairing + "-" +
            elapsedRepairTime + "-" +
            isDead;

    return data;
}

    public void Deserialize(string data)
    {
        // Example: "ArcherTower-250-False-0-False" splits into 5 parts, so first is 1. A name with
        // one '-' gives 6 parts, so first is 2, and the same four fields are read.
        string[] lines = data.Split('-');

        if (lines.Length < 5)
        {
            Debug.LogError("Battle Tower Deserialize invalid data length: " + data);
            // Every failure path leaves the tower alive at 0.1 health, and the fields read before
            // a parse error keep their parsed values.
            isDead = false;
            healthPoints = (0.1f); //stops the tower from being dead
            return;
        }

        try
        {
            int first = lines.Length - 4;
            healthPoints = double.Parse(lines[first]);
            // bool.Parse accepts "True" and "False" case-insensitively, which matches how
            // Serialize writes the flags.
            isRepairing = bool.Parse(lines[first + 1]);
            elapsedRepairTime = float.Parse(lines[first + 2]);
            isDead = bool.Parse(lines[first + 3]);

            if (isDead || (healthPoints == 0)) //a tower cannot be deserialized as isDead or with zero health, it means theres a damage or serialization issue
            {
                isDead = false;
                healthPoints = (0.1f); //stops the tower from being dead
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("BattleTower deserialize error!   Data: " + data + " Exception: " + e.Message);
            isDead = false;
            healthPoints = (0.1f); //stops the tower from being dead
        }
    }

    public enum Type : int
    {
        Gate = 0,
        ArcherTower = 1,
        WizardTower = 2,
        Barracks = 3,
        Waypoint = 4,
    }
}
