/*
 * Runs one battlefield soldier, melee or ranged, on either side. Each physics step FixedUpdate
 * refreshes the target through FindNewTarget and SelectClosestTarget, reading the battle's soldier
 * and tower lists and the player target. It then settles a State and runs the matching Do routine;
 * ranged soldiers go through UpdateRangedAttackerState for range and line of sight. Melee attacks
 * deal damage at once, while ranged attacks launch pooled projectiles through MountProjectile and
 * the FireProjectile coroutine. Collisions feed back into targeting and let archers and wizards
 * mount friendly towers, and withdrawal and death hand the soldier back to the battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using AltaNix;
using Random = UnityEngine.Random;

public class Soldier : DamageableObject
{
	/// <summary>
	/// Per-soldier scaling tables. Each array is indexed by soldierIndex, and the damage and health
	/// properties below multiply their base values by the entry for this soldier's side.
	/// </summary>
	public class Modifiers
	{
		public double[] attackDamageModifierArray;
		public double[] healthPointsModifierArray;
		public double[] trainingTimeModifierArray;
		public double[] soldierCostModifierArray;
	}
    public enum Type { HandToHand, Archer, Wizard }
    public int soldierIndex;
    public Type type;
    /// <summary>
    /// FindingTarget has no case in FixedUpdate's switch, so a soldier in that state does nothing
    /// in the switch that step; on the next step a ranged soldier with a live target goes through
    /// UpdateRangedAttackerState again.
    /// </summary>
    public enum State { Withdraw, FindingTarget, MovingToTarget, AttackingHandToHand, AttackingProjectile, Paused }
    public State state = State.MovingToTarget;
    private GameObject target;
    // state variables
    public bool isTowerMounted { get; private set; }
    private SoldierBotControl botControl;
    private SpawnArea mountedSpawnArea;

    /// <summary>
    /// Seconds of moving before DoMoveToTarget calls FindNewTarget again, so moving soldiers
    /// re-pick targets at this interval (0.5 s by default).
    /// </summary>
    public float moveToTargetRetargetDuration = 0.5f;
    //
    public GameObject projectilePrefab;
    public Projectile[] projectilePool;
    /// <summary>
    /// Game time before which DoAttack won't strike; starting at 1.0 delays the first attack until
    /// one second of game time has passed.
    /// </summary>
    private float nextAttackTime = 1.0f;
    public int projectilePoolSize = 10;
    /// <summary>
    /// Slot in projectilePool that MountProjectile arms next; FireProjectile advances it modulo
    /// projectilePoolSize after each launch.
    /// </summary>
    public int projectileIndex;
    public Transform projectileAttachPoint;
    public float projectileFireDelay = 1f;
    public float projectileVelocity = 50f;
    public float maxShootingDistance = 50f;
    /// <summary>
    /// Ranged soldiers always target a ground soldier nearer than this, ahead of every other choice
    /// in SelectClosestTarget.
    /// </summary>
    public float minSoldierShootingDistance = 10f;
    public float heightAdjustMultiplier = 1f;
    //
    public ParticleSystem deathParticles;
    public GameObject startingLocationObject;
    //
    private static GameObject soldierInfoTextPrefab;
    private TextMesh soldierInfoText;
    //
    private float pauseUntilTime;
    private float doUnstickUntilTime;
    private float unstickTurnEndTime;
    private float noTargetTimeAccrual;
    /// <summary>
    /// Game time after which UpdateRangedAttackerState forces a retarget, spacing ranged retargets
    /// about 0.5 s apart.
    /// </summary>
    private float nextArcherTargetTime;
    private float velocity;
    private int pauseCount;
    public bool isTargetObstructed;
    public bool isInRange;
    public bool isTooClose;
    //
    private float lastTargetContactTime;
    private float moveToTargetTimeAccrual;
    private bool isFiring;
	//
	public double baseDamagePerAttack = 1.0;
	/// <summary>
	/// Base damage scaled by this side's modifier for this soldier; for example a base of 1.0 and a
	/// modifier entry of 1.5 give 1.5 damage per hit.
	/// </summary>
	public double damagePerAttack {
		get {
			if (isPlayer) {
				return baseDamagePerAttack * BattleManager.playerModifiers.attackDamageModifierArray [soldierIndex];
			} else {
				return baseDamagePerAttack * BattleManager.enemyModifiers.attackDamageModifierArray [soldierIndex];
			}
		}
	}
	/// <summary>
	/// Health cap is computed the same way, base times the side's health modifier at soldierIndex,
	/// so it follows the modifier arrays whenever they are read.
	/// </summary>
	public override double maxHealthPoints {
		get {
			if (isPlayer) {
				return baseMaxHealthPoints * BattleManager.playerModifiers.healthPointsModifierArray [soldierIndex];
			} else {
				return baseMaxHealthPoints * BattleManager.enemyModifiers.healthPointsModifierArray [soldierIndex];
			}
		}
	}
	public double secondsPerAttack = 1.0;
	//
	public float buildingDamageMultiplier = 1f;
    //
    public bool isRangedAttacker {
        get {
            return (type == Type.Archer || type == Type.Wizard);
        }
    }

    public bool isWithdrawing { get; private set; }
    //
    private static LayerMask playerSoldierLayer {
        get {
            return LayerMask.NameToLayer("PlayerSoldier");
        }
    }
    private static LayerMask enemySoldierLayer {
        get {
            return LayerMask.NameToLayer("EnemySoldier");
        }
    }

    /// <summary>
    /// Sets up per-instance objects and picks a first target. It runs after the spawner has set
    /// isPlayer, tag and soldierIndex, because layers, projectile damage and modifiers read them
    /// here.
    /// </summary>
    public void Start()
    {
        //
        deathParticles = Instantiate(deathParticles);
        deathParticles.transform.parent = transform;
        deathParticles.transform.localPosition = Vector3.zero;
        //
        if (isPlayer)
            AltaNix.Utilities.ChangeLayerRecursive(this.gameObject, (int)playerSoldierLayer);
        else
            AltaNix.Utilities.ChangeLayerRecursive(this.gameObject, (int)enemySoldierLayer);

        // The info text prefab is loaded once and shared through a static field by every soldier.
        if (soldierInfoTextPrefab == null)
        {
            soldierInfoTextPrefab = Resources.Load("SoldierInfoText") as GameObject;
        }

        soldierInfoText = Instantiate(soldierInfoTextPrefab).GetComponent<TextMesh>();
        soldierInfoText.transform.parent = this.transform;

        //
        if (projectilePrefab) {
            projectilePool = new Projectile[projectilePoolSize];
            GameObject pool = new GameObject(this.name + "ProjectilePool");
            pool.transform.parent = gameObject.transform.parent;

            for (int i = 0; i < projectilePoolSize; i++)
            {
                GameObject newObj = Instantiate(projectilePrefab);
                projectilePool[i] = newObj.GetComponent<Projectile>();
                projectilePool[i].owner = this.gameObject;
                projectilePool[i].tag = this.tag;
                if (isPlayer)
                {
                    projectilePool[i].gameObject.layer = Projectile.playerProjectileLayer;
                }
                else
                {
                    projectilePool[i].gameObject.layer = Projectile.enemyProjectileLayer;
                }
                // Damage is copied into each projectile once, here, so modifier changes after
                // Start don't reach the pooled projectiles.
                projectilePool[i].damageAmount = damagePerAttack;
                projectilePool[i].buildingDamageMultiplier = buildingDamageMultiplier;
                projectilePool[i].transform.parent = pool.transform;
                Collider projCol = projectilePool[i].gameObject.GetComponent<Collider>();
                Collider ownerCol = this.GetComponent<Collider>();
                // IgnoreCollision needs the projectile collider active, so this runs before the
                // projectile is deactivated below.
                if (!projCol.gameObject.activeSelf || !projCol.gameObject.activeInHierarchy)
                {
                    Debug.LogError("FireProjectile - projectile collider not active!");
                }
                Physics.IgnoreCollision(projCol, ownerCol);
                // Pooled projectiles start inactive with script and collider off; MountProjectile
                // and FireProjectile switch them back on.
                projectilePool[i].gameObject.SetActive(false);
                projectilePool[i].enabled = false;
                projCol.enabled = false;
            }
        }

        botControl = GetComponent<SoldierBotControl>();
        // FindNewTarget also sets MovingToTarget, so every soldier starts its first physics step
        // moving.
        FindNewTarget();
    }
    /// <summary>
    /// Builds the candidates for targeting: opposing soldiers while the battle is underway. Unless
    /// soldiersOnly is set or this is an archer, it also adds either the active player target
    /// (player side) or the opposing towers. With no battle underway the list starts empty.
    /// </summary>
    private List<DamageableObject> GetAvailableTargetsList(bool soldiersOnly = false)
    {
        List<DamageableObject> targetsList = new List<DamageableObject>();

        // The battle builds these lists anew on each call, so Add and AddRange below change only
        // this copy.
        if (battle.isBattleUnderway)
        {
            if (isPlayer)
                targetsList = battle.enemySoldierList;
            else
                targetsList = battle.playerSoldierList;
        }

        if (soldiersOnly)
        {
            return targetsList;
        }

        // Archers only target enemy soldiers
        if (type != Type.Archer)
        {
            if (isPlayer)
            {
                if (battle.playerTarget != null && battle.playerTarget.isActiveAndEnabled)
                    targetsList.Add(battle.playerTarget);
                else
                    targetsList.AddRange(battle.enemyTowerList);
            }
            else
                targetsList.AddRange(battle.playerTowerList);
        }

        return targetsList;

    }
    /// <summary>
    /// Chooses a target by distance, keeping three nearest candidates: the closest ground soldier,
    /// the closest tower-mounted soldier and the closest tower. Any distance left at float.MaxValue
    /// means no candidate of that kind, so comparisons against it fail without extra null checks.
    /// </summary>
    private void SelectClosestTarget()
    {
        // get availabe targets
        bool soldiersOnly = false;
        if (type == Type.Archer)
        {
            soldiersOnly = true;
        }
        List<DamageableObject> targetsList = GetAvailableTargetsList(soldiersOnly);

        Soldier closestTargetSoldier = null;
        float closestSoldierDistance = float.MaxValue;
        // other soldiers mounted on towers
        Soldier closestEnemyTowerSoldier = null;
        float closestEnemyTowerSoldierDistance = float.MaxValue;
        // Towers
        BattleTower closestTower = null;
        float closestTowerDistance = float.MaxValue;
        foreach (DamageableObject obj in targetsList)
        {
            // An object can count both as a soldier and as a tower; the two checks are
            // independent.
            Soldier soldier = obj.GetComponent<Soldier>();
            float distance = (obj.transform.position - this.transform.position).magnitude;
            if (soldier)
            {
                if (!soldier.isTowerMounted)
                {
                    if (closestTargetSoldier == null)
                    {
                        closestTargetSoldier = soldier;
                        closestSoldierDistance = distance;
                    }
                    else if (distance < closestSoldierDistance)
                    {
                        closestTargetSoldier = soldier;
                        closestSoldierDistance = distance;
                    }
                }
                else
                {
                    if (closestEnemyTowerSoldier == null)
                    {
                        closestEnemyTowerSoldier = soldier;
                        closestEnemyTowerSoldierDistance = distance;
                    }
                    else if (distance < closestEnemyTowerSoldierDistance)
                    {
                        closestEnemyTowerSoldier = soldier;
                        closestEnemyTowerSoldierDistance = distance;
                    }
                }
            }
            BattleTower tower = obj.GetComponent<BattleTower>();
            if (tower)
            {
                if (closestTower == null)
                {
                    closestTower = tower;
                    closestTowerDistance = distance;
                }
                else if (distance < closestTowerDistance)
                {
                    closestTower = tower;
                    closestTowerDistance = distance;
                }
            }
        }

        // find out about tower in target
        Soldier soldierOnTower = null;
        float distanceToSoldierOnTower = float.MaxValue;
        // For the player side, finds a soldier mounted on the player's chosen tower. If several
        // spawn areas hold soldiers, the last one in spawnAreas wins.
        if (isPlayer && battle.isPlayerTargetValid)
        {
            BattleTower targetTower = battle.playerTarget.GetComponent<BattleTower>();
            foreach (SpawnArea spawnArea in targetTower.spawnAreas)
            {
                if (spawnArea.mountedSoldier)
                {
                    soldierOnTower = spawnArea.mountedSoldier;
                    distanceToSoldierOnTower = (spawnArea.mountedSoldier.transform.position - this.transform.position).magnitude;
                }
            }
        }

        // Ranged priority: a ground soldier inside minSoldierShootingDistance, then the soldier on
        // the player's target tower, then any mounted soldier, each only within
        // maxShootingDistance. For example, with a minimum of 10 a soldier at 8 units is chosen
        // even when a mounted soldier is at 20.
        if (isRangedAttacker)
        {
            if (closestSoldierDistance < minSoldierShootingDistance)
            {
                target = closestTargetSoldier.gameObject;
            }
            else if (soldierOnTower && distanceToSoldierOnTower < maxShootingDistance)
            {
                target = soldierOnTower.gameObject;
            }
            else if (closestEnemyTowerSoldier && closestEnemyTowerSoldierDistance < maxShootingDistance)
            {
                target = closestEnemyTowerSoldier.gameObject;
            }
            else
            {
                // Archers in this branch take the nearest ground soldier, and the player's target
                // only when no soldier exists.
                if (type == Type.Archer) // Archers don't target towers
                {
                    if (closestTargetSoldier)
                    {
                        target = closestTargetSoldier.gameObject;
                    }
                    else if (isPlayer && battle.isPlayerTargetValid)
                    {
                        target = battle.playerTarget.gameObject;
                    }
                }
                else
                {
                    // Wizards go for the player's target when it is in range. When it is out of
                    // range, the nearer of it and the closest ground soldier wins.
                    if (isPlayer && battle.isPlayerTargetValid)
                    {
                        float distanceToTarget      = (battle.playerTarget.transform.position - this.transform.position).magnitude;
                        if (distanceToTarget < maxShootingDistance)
                        {
                            target = battle.playerTarget.gameObject;
                        }
                        else
                        {
                            if (closestSoldierDistance < distanceToTarget)
                            {
                                target = closestTargetSoldier.gameObject;
                            }
                            else
                            {
                                target = battle.playerTarget.gameObject;
                            }
                        }
                    }
                    else
                    {
                        // With no player target, the nearer of closest soldier and closest tower
                        // wins; a missing soldier has distance float.MaxValue and so loses.
                        if (closestSoldierDistance < closestTowerDistance)
                        {
                            target = closestTargetSoldier.gameObject;
                        }
                        else if (closestTower)
                        {
                            target = closestTower.gameObject;
                        }

                    }
                }
            }
        }
        else
        {
            // Melee soldiers compare the closest ground soldier with the player's target or the
            // closest tower and return early when the soldier is nearer.
            if (closestTargetSoldier)
            {
                if (isPlayer && battle.isPlayerTargetValid)
                {
                    float distanceToTarget      = (battle.playerTarget.transform.position - this.transform.position).magnitude;
                    if (closestSoldierDistance < distanceToTarget)
                    {
                        target = closestTargetSoldier.gameObject;
                    }
                    else
                    {
                        target = battle.playerTarget.gameObject;
                    }
                    return;
                }
                else
                {
                    if (closestSoldierDistance < closestTowerDistance)
                    {
                        target = closestTargetSoldier.gameObject;
                        return;
                    }
                }
            }
            // Both assignments can run; a closest tower, when found, is assigned last and so is
            // the target left in place.
            if (isPlayer && battle.isPlayerTargetValid)
            {
                target = battle.playerTarget.gameObject;
            }
            if (closestTower)
            {
                target = closestTower.gameObject;
            }
        }
    }
    /// <summary>
    /// Picks a random candidate from GetAvailableTargetsList. For the player side a non-archer
    /// switches to the player target when that is nearer, comparing squared distances.
    /// </summary>
    private void SelectRandomTarget(bool soldiersOnly=false)
    {
        // get availabe targets
        List<DamageableObject> targetsList = GetAvailableTargetsList(soldiersOnly);

        // An empty list on the player side falls back to the player target even if it is inactive
        // or dead.
        if (targetsList.Count == 0 && isPlayer && battle.playerTarget != null)
        {
            target = battle.playerTarget.gameObject;
            return;
        }
        // Random.Range with int bounds excludes the top, so a count of 0 yields 0, which the next
        // check turns into a null target.
        int randomIndex = Random.Range(0, targetsList.Count);
        if (randomIndex >= targetsList.Count)
        {
            target = null;
            return;
        }
        else
        {
            // Skipping over self wraps around; in a list of one holding this soldier the index
            // comes back to self.
            if (targetsList[randomIndex] == this)
            {
                randomIndex++;
                randomIndex %= targetsList.Count;
            }

            target = targetsList[randomIndex].gameObject;

            float closestPositionDistance = (target.transform.position - this.transform.position).sqrMagnitude;

            // overrides the random target
            if (isPlayer)
            {
                if (type != Type.Archer && battle.playerTarget && battle.playerTarget.isActiveAndEnabled && !battle.playerTarget.isDead)
                {
                    float distanceToPlayer = (battle.playerTarget.transform.position - this.transform.position).sqrMagnitude;
                    if (distanceToPlayer < closestPositionDistance)
                    {
                        closestPositionDistance = distanceToPlayer;
                        target = battle.playerTarget.gameObject;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Per physics step: make sure a target exists, re-evaluate the state from target and contact,
    /// restore non-kinematic physics when not meleeing, then run the routine for the current state.
    /// </summary>
    private void FixedUpdate()
    {
        if (target == null)
        {
            FindNewTarget();
        }
        if (state == State.Paused || state == State.Withdraw)
        {
            // paused and withdrawing soldiers are handled by the state switch below
        }
        else if (target == null || !target.gameObject.activeSelf)
        {
            if (isWithdrawing)
            {
                state = State.Withdraw;
            }
            else
            {
                DoPause();
                FindNewTarget(false);
            }
        }
        else
        {
            // Reaching within 1 unit of a tower site (squared distance below 1) forces a new
            // target and ends this step.
            if (state == State.MovingToTarget && target.GetComponent<BattleTowerSite>() != null)
            {
                if ((this.transform.position - target.transform.position).sqrMagnitude < 1f) {
                    FindNewTarget(true);
                    return;
                }
            }
            if (type == Type.HandToHand)
            {
                // Melee contact counts while a collision happened within the last 0.5 s. Losing
                // contact while attacking re-targets, and contact with a soldier starts or keeps
                // the attack.
                float timeSinceTargetContact = Time.time - lastTargetContactTime;
                Soldier targetSoldier = target.GetComponent<Soldier>();
                if (isWithdrawing)
                {
                    state = State.Withdraw;
                }
                else if (timeSinceTargetContact > 0.5f && state == State.AttackingHandToHand)
                {
                    FindNewTarget();
                }
                else if (timeSinceTargetContact <= 0.5f && target && targetSoldier != null)
                {
                    state = State.AttackingHandToHand;
                }
            }
            else if (isRangedAttacker)
            {
                UpdateRangedAttackerState();
            }
        }
        // The rigidbody is frozen only while meleeing or mounted; every other state hands the
        // soldier back to physics here.
        if (state != State.AttackingHandToHand && !isTowerMounted)
        {
            GetComponent<Rigidbody>().isKinematic = false;
        }
        switch (state)
        {
            case State.Withdraw:
            {
                DoWithdraw();
                break;
            }
            case State.Paused:
                {
                    botControl.Stop();
                    // When the random pause ends, the soldier withdraws, re-checks ranged state or
                    // re-targets, according to its kind.
                    if (Time.time > pauseUntilTime)
                    {
                        if (isWithdrawing)
                        {
                            state = State.Withdraw;
                        }
                        else if (isRangedAttacker)
                        {
                            UpdateRangedAttackerState();
                        }
                        else
                        {
                            FindNewTarget();
                        }
                    }
                    break;
                }
            case State.MovingToTarget:
                {
                    DoMoveToTarget();
                    break;
                }
            case State.AttackingHandToHand:
                {
                    // Kinematic during melee holds the soldier in place while it trades blows.
                    GetComponent<Rigidbody>().isKinematic = true;
                    DoHandToHandAttack();
                    break;
                }
            case State.AttackingProjectile:
                {
                    botControl.Stop();
                    DoProjectileAttack();
                    break;
                }
        }
    }

    /// <summary>
    /// Aim point for ranged use: the centre of the target's collider bounds, the transform position
    /// when there is no collider, or the origin when there is no target.
    /// </summary>
    private Vector3 GetTargetRangedTargettingPosition()
    {
        if (target == null)
            return Vector3.zero;
        if (target.GetComponent<Collider>() == null)
            return target.transform.position;

        // Aim at roughly the center of the target's collider.
        return target.GetComponent<Collider>().bounds.center;
    }
    /// <summary>
    /// Decides a ranged soldier's state from range and line of sight. isTargetObstructed, isInRange
    /// and isTooClose are reset first so the debug text and DoMoveToTarget see only this step's
    /// results.
    /// </summary>
    private void UpdateRangedAttackerState()
    {
        isTargetObstructed = false;
        isInRange = false;
        isTooClose = false;

        if (isWithdrawing)
        {
            state = State.Withdraw;
            return;
        }

        if (isTowerMounted)
        {
            // If the tower under a mounted soldier dies, the soldier dies too, and nothing more
            // runs for that tick.
            if (mountedSpawnArea.containingTower.isDead)
            {
                DoDeath();
                return;
            }

            // A mounted soldier stays frozen on its spawn area, always facing the target.
            LookAtTarget();
            botControl.Stop();
            GetComponent<Rigidbody>().isKinematic = true;
            if (target != null)
            {
				#region fixtowersoldierstuck
                // Places the mounted soldier toward the target on the spawn area's top face. The
                // flat direction is scaled by the squared length of the area's extents and clamped
                // into its bounds; for extents of (1,1,1) the offset is 3 units before clamping.
                Bounds spawnBounds = mountedSpawnArea.GetComponent<Collider>().bounds;
                Vector3 offset = target.transform.position - mountedSpawnArea.transform.position;
                offset.y = 0;
                offset.Normalize();
                offset *= spawnBounds.extents.sqrMagnitude;
                Vector3 moveTo = offset + mountedSpawnArea.transform.position;
                moveTo.x = Mathf.Clamp(moveTo.x, spawnBounds.min.x, spawnBounds.max.x);
                moveTo.y = spawnBounds.max.y;
                moveTo.z = Mathf.Clamp(moveTo.z, spawnBounds.min.z, spawnBounds.max.z);

                transform.position = moveTo;
                #endregion fixtowersoldierstuck
            }
        }

        Soldier targetSoldier                   = target != null ? target.GetComponent<Soldier>() : null;
        Vector3 targetFriendlyPosition          = GetTargetRangedTargettingPosition();
        Vector3 flatTargetPosition = targetFriendlyPosition;
        flatTargetPosition.y = 0;
        Vector3 flatPosition = this.transform.position;
        flatPosition.y = 0;
        Vector3 flatFriendlyDiff                = flatTargetPosition - flatPosition;
        float flatFriendlyDistanceSquared       = flatFriendlyDiff.sqrMagnitude;

        if (isWithdrawing)
        {
            Debug.LogError("Withdrawing but calling UpdateRangedAttackerState().   SHOULD NEVER GET HERE!");
            return;
        }

        if (target == null)
        {
            DoPause();
            FindNewTarget(false);
            return;
        }

        // Every 0.5 s the step is spent re-targeting instead of deciding, so state updates resume
        // on the following steps.
        if (Time.time > this.nextArcherTargetTime)
        {
            this.nextArcherTargetTime = Time.time + 0.5f;
            FindNewTarget(false);
            return;
        }


        // Same-tag targets and non-damageable objects leave the state unchanged.
        if (target.tag == this.tag || target.GetComponent<DamageableObject>() == null)
            return;

        // Range uses flat squared distance so height is ignored; with maxShootingDistance 50 the
        // limit is 2500.
        if (flatFriendlyDistanceSquared <= (maxShootingDistance * maxShootingDistance) && target.tag != this.tag)
        {
            isInRange = true;
            // An archer facing a tower when the enemy side has no soldiers queued or on the field
            // pauses instead of shooting.
            if (type == Type.Archer && target.GetComponent<BattleTower>() && battle.enemyUnitsInQueues == 0 && battle.enemySoldierList.Count == 0) {
                DoPause();
                return;
            }
            isTargetObstructed = false;
            isTooClose = false;

            RaycastHit hit;
            // The cast starts 1 unit up and 1 unit behind the soldier and aims 1 unit above the
            // target point.
            Vector3 raycastOrigin = transform.position + new Vector3(0, 1f, 0);
            raycastOrigin -= transform.forward; /// stopped it from hitting the archer base
            Vector3 raycastDirection = targetFriendlyPosition + new Vector3(0, 1f, 0) - raycastOrigin;
            raycastDirection.Normalize();
            Ray ray = new Ray(raycastOrigin, raycastDirection);

            Debug.DrawLine(raycastOrigin, targetFriendlyPosition + new Vector3(0, 1f, 0), Color.yellow);

            Soldier obstructingSoldier          = null;
            LayerMask ignoreMask = 0;
            // The mask covers every layer except this side's soldier layer, so friendly soldiers
            // never count as obstructions.
            ignoreMask = ~(1 << (int)playerSoldierLayer);
            if (!isPlayer) {
                ignoreMask = ~(1 << (int)enemySoldierLayer);
            }

            // Any hit other than the target marks the shot obstructed and records the blocker if
            // it is a soldier.
            if (Physics.SphereCast(ray, 0.5f, out hit,maxShootingDistance + 1, ignoreMask))
            {
                if (hit.collider.gameObject != target)
                {
                    isTargetObstructed = true;
                    obstructingSoldier = hit.collider.gameObject.GetComponent<Soldier>();
                }
            }

            if (!isTargetObstructed)
            {
                if (type == Type.Archer && targetSoldier == null)
                {
                    // Archers don't fire at towers, only soldiers.  They rush the towers instead
                    state = State.FindingTarget;
                }
                else
                {
                    state = State.AttackingProjectile;
                }
                return;
            }
            else
            {
                // Mounted soldiers fire regardless of obstruction, since they cannot move to clear
                // the line.
                if (isTowerMounted)
                {
                    if (type == Type.Archer && targetSoldier == null)
                    {
                        // Archers don't fire at towers, only soldiers.   They rush the towers instead
                        state = State.FindingTarget;
                    }
                    else
                    {
                        state = State.AttackingProjectile;
                    }
                    return;
                }
                else if (obstructingSoldier && obstructingSoldier.tag != this.tag)
                {
                    state = State.AttackingProjectile;
                    return;
                }
                else
                {
                    // Blocked by something else, the soldier moves only when within half the
                    // shooting range (25 units at the default 50); farther away the state stays as
                    // it was.
                    if (Mathf.Sqrt(flatFriendlyDistanceSquared) <= (maxShootingDistance / 2f))
                    {
                        isTooClose = true;
                        state = State.MovingToTarget;
                    }
                    return;
                }
            }
        }
        else
        {
            state = State.MovingToTarget;
            return;
        }
    }
    /// <summary>
    /// Per frame: logs destroyed pool projectiles or a missing start location, and shows or hides
    /// the debug text above the soldier.
    /// </summary>
    private void Update()
    {
		#region Checkfordestroyedprojectiles
		for (int i = 0; i < projectilePool.Length; i++) {
			if (projectilePool [i] == null) {
				Debug.LogError ("SOLDIER Update: " + this.name + "'s projectile " + i + " has been destroyed or set to NULL!");
			}
		}
		#endregion Checkfordestroyedprojectiles

		if (startingLocationObject == null)
        {
            Debug.LogError("Soldier: returnLocationObject not defined for '" + this.name + "'  Was it destroyed in battle?");
        }

        if (battle.showDebug || (CapGameManager.instance && CapGameManager.instance.showDebug))
        {
            soldierInfoText.gameObject.SetActive(true);
            // The text is positioned by mapping a point 2 units above the soldier from the main
            // camera into the UI camera's space.
            soldierInfoText.transform.position = AltaNix.Utilities.TranslatePointBetweenCameras(
               transform.position + new Vector3(0, 2, 0),
               ViewManager.instance.mainCamera, ViewManager.instance.uiCamera);
            soldierInfoText.transform.eulerAngles = Vector3.zero;
            soldierInfoText.text = "" + state;
            soldierInfoText.text += "\n" + velocity.ToString("##.00");
            if (this.target != null)
            {
                soldierInfoText.text += "\n" + target.name + " | " + target.tag;
                if (isRangedAttacker)
                {
                    soldierInfoText.text += "\nIsTargetObstructed? " + isTargetObstructed;
                    soldierInfoText.text += "\nIsInRange? " + isInRange;
                    soldierInfoText.text += "\nIsTooClost? " + isTooClose;
                }
            }
        }
        else
        {
            soldierInfoText.gameObject.SetActive(false);
        }
        UpdateMeter();
    }

    /// <summary>
    /// Clears melee contact so a fresh target isn't treated as already touched. By default it
    /// restarts movement; passing false keeps the current state, such as Paused.
    /// </summary>
    public void FindNewTarget(bool setMovingToTargetState=true)
    {
        lastTargetContactTime = -9999;
        FindTarget();
        if (setMovingToTargetState)
        {
            state = State.MovingToTarget;
        }
    }

    /// <summary>
    /// Withdrawing soldiers target their starting location; the rest choose by distance.
    /// </summary>
    private void FindTarget()
    {
        if (isWithdrawing)
        {
            target = startingLocationObject;
        }
        else
        {
            SelectClosestTarget();
        }

        // Time adds up on every call whether or not a target was found. Between 1 and 2 seconds of
        // total the bot is told to run, and past 2 it resets to zero.
        noTargetTimeAccrual += Time.deltaTime;
        if (noTargetTimeAccrual > 1f)
        {
            botControl.Run();
        }
        if (noTargetTimeAccrual > 2f)
        {
            noTargetTimeAccrual = 0;
        }
    }

    /// <summary>
    /// Moves a withdrawing soldier back toward its start and finishes the withdrawal when it is
    /// mounted or within about 1.73 units (squared distance 3).
    /// </summary>
    private void DoWithdraw()
    {
        if (isWithdrawing)
        {
            // FindNewTarget sets the start location as target while isWithdrawing is set, which
            // DoMoveToTarget then uses.
            FindNewTarget();
            Vector3 toTarget = startingLocationObject.transform.position - this.transform.position;
            float distanceToStartSquared = toTarget.sqrMagnitude;

            if (isTowerMounted || distanceToStartSquared <= 3.0f)
            {
                DoImmediateWithdraw();
            }
            else
            {
                DoMoveToTarget();
            }
        }
        else
        {
            Debug.LogError("Soldier DoWithdraw: isWithdrawing not set!");
        }
    }

    private float GetAngleToPoint(Vector3 point)
    {
        Vector3 toPoint = point - transform.position;
        return Utilities.GetAngle(transform.forward, toPoint);
    }
    /// <summary>
    /// Angle from facing to target as given by Utilities.GetAngle, or 0 without a target, which
    /// lets DoHandToHandAttack skip turning.
    /// </summary>
    private float angleToTarget
    {
        get
        {
            if (target)
            {
                Vector3 toTarget = target.transform.position - transform.position;
                return Utilities.GetAngle(transform.forward, toTarget);
            }
            return 0;
        }
    }
    private void LookAtTarget()
    {
        if (target)
        {
            transform.LookAt(target.transform);
            // Only yaw is kept, so soldiers don't tilt toward targets above or below them.
            transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
        }
    }
    private void DoProjectileAttack()
    {
        state = State.AttackingProjectile;
        botControl.Stop();
        LookAtTarget();
        DoAttack();
    }
    /// <summary>
    /// Turns toward the target by Time.fixedDeltaTime degrees about y each step while it is more
    /// than 5 degrees off, with the sign taken from angleToTarget, then attacks.
    /// </summary>
    private void DoHandToHandAttack()
    {
        botControl.Stop();
        if (angleToTarget > 5f)
        {
            AddToRigidBodyAngle(new Vector3(0, Time.fixedDeltaTime, 0));
        }
        else if (angleToTarget < -5f)
        {
            AddToRigidBodyAngle(new Vector3(0, -Time.fixedDeltaTime, 0));
        }
        DoAttack();
    }

    /// <summary>
    /// Goes through Rigidbody.MoveRotation so the turn is applied by physics.
    /// </summary>
    private void AddToRigidBodyAngle(Vector3 addVector)
    {
        Quaternion toRotation = transform.rotation;
        toRotation.eulerAngles += addVector;
        GetComponent<Rigidbody>().MoveRotation(toRotation);
    }

    /// <summary>
    /// Steers the bot toward the target; mounted soldiers never move. It also re-targets every
    /// moveToTargetRetargetDuration seconds, and that re-target puts the state back to
    /// MovingToTarget.
    /// </summary>
    private void DoMoveToTarget()
    {
        if (isTowerMounted)
        {
            return;
        }
        if (target)
        {
            Vector3 toMove = target.transform.position;
            // A ranged soldier too close behind an obstacle to an enemy soldier steps back and
            // slides sideways. Its z goes to the target's z minus 4.5 plus offsets from time and
            // instance ID; for time 10 and odd ID 7, zMod is 2 and xMod is 9, giving the target's
            // z plus 6.5.
            if (isRangedAttacker && isTargetObstructed && isTooClose && target.GetComponent<Soldier>())
            {
                toMove = transform.position - transform.forward;
                float zMod = Time.time / 5f;
                if (Mathf.Abs(gameObject.GetInstanceID()) % 2 == 0)
                {
                    zMod = -zMod;
                }
                float xMod = Mathf.Abs(zMod + gameObject.GetInstanceID()) % 10f;
                toMove.z = target.transform.position.z - 4.5f + xMod + zMod;
            }
            botControl.RunToNavTarget(toMove);
        }
        moveToTargetTimeAccrual += Time.deltaTime;
        if (moveToTargetTimeAccrual > moveToTargetRetargetDuration)
        {
            moveToTargetTimeAccrual = 0;
            FindNewTarget();
        }
    }

    /// <summary>
    /// Attacks when the cooldown has passed and re-arms it with a random spread of plus or minus 10
    /// percent; at secondsPerAttack 1.0 the next attack comes 0.9 to 1.1 s later.
    /// </summary>
    private void DoAttack()
    {
        if (Time.time > nextAttackTime)
        {
            botControl.DoAttack();
            nextAttackTime = Time.time + Random.Range((float)(secondsPerAttack * 0.9f), (float)(secondsPerAttack * 1.1f));
            if (type == Type.HandToHand)
            {
                DamageableObject targetObject = target.GetComponent<DamageableObject>();
                if (targetObject != null)
                {
                    targetObject.ApplyDamage(damagePerAttack, true);
                }
            }
            else if (isRangedAttacker)
            {
                // Ranged attacks arm the next pooled projectile now and launch it after
                // projectileFireDelay, provided the soldier is still active so the coroutine can
                // start.
                MountProjectile();
                if (this.gameObject.activeSelf)
                {
                    StartCoroutine(FireProjectile(this.projectileFireDelay));
                }
            }
        }
    }

    /// <summary>
    /// Arms the current pool slot as a held, non-colliding projectile aimed at the target. A
    /// destroyed slot is logged and skipped by advancing the index, and nothing is armed that time.
    /// </summary>
    private void MountProjectile()
    {
        if (projectilePool[projectileIndex] == null)
        {
            Debug.LogError("MountProjectile ERROR: " + this.name + "'s projectile "+ projectileIndex + " is NULL.");
            projectileIndex++;
            projectileIndex = projectileIndex % projectilePool.Length;
            return;
        }
        projectilePool[projectileIndex].GetComponent<Rigidbody>().isKinematic = true;
        projectilePool[projectileIndex].GetComponent<Collider>().enabled = false;
        projectilePool[projectileIndex].gameObject.SetActive(true);
        projectilePool[projectileIndex].GetComponent<Collider>().enabled = false;
        projectilePool[projectileIndex].GetComponent<Rigidbody>().isKinematic = true;
        projectilePool[projectileIndex].transform.position = projectileAttachPoint.position;
        projectilePool[projectileIndex].transform.LookAt(GetTargetRangedTargettingPosition());
        // Non-wizards carry the projectile at the attach point; a wizard's projectile floats 2
        // units above the soldier, parented to the soldier.
        if (type != Type.Wizard)
        {
            projectilePool[projectileIndex].transform.parent = projectileAttachPoint;
        }
        else
        {
            projectilePool[projectileIndex].transform.position = transform.position + new Vector3(0, 2, 0);
            projectilePool[projectileIndex].transform.parent = transform;
        }
    }

    /// <summary>
    /// Launches the armed projectile after a delay. isFiring makes any call that starts during the
    /// wait return at once, so one launch is pending at a time.
    /// </summary>
    private IEnumerator FireProjectile(float delay)
    {
        if (!isFiring)
        {
            isFiring = true;
            yield return new WaitForSeconds(delay);
            // see if we've been killed or our mission got scrubbed.
            if (target != null && !this.isDead)
            {
                Vector3 projectileTarget = GetTargetRangedTargettingPosition();
                projectilePool[projectileIndex].transform.LookAt(projectileTarget);
                Vector3 angle = projectilePool[projectileIndex].transform.eulerAngles;
                // The firing angle is negated because a positive x rotation in Unity pitches the
                // forward vector downward.
                angle.x = -Utilities.CalculateProjectileFiringAngle(projectileVelocity, projectilePool[projectileIndex].transform.position, projectileTarget);
                projectilePool[projectileIndex].transform.eulerAngles = angle;
                projectilePool[projectileIndex].GetComponent<Rigidbody>().isKinematic = false;
                // Reparenting to the soldier's parent frees the projectile from the soldier before
                // it gains velocity.
                projectilePool[projectileIndex].transform.parent = this.transform.parent;
                //
                projectilePool[projectileIndex].GetComponent<Rigidbody>().velocity = projectilePool[projectileIndex].transform.forward * projectileVelocity;
                projectilePool[projectileIndex].enabled = true;
                projectilePool[projectileIndex].GetComponent<Collider>().enabled = true;
                Physics.IgnoreCollision(projectilePool[projectileIndex].GetComponent<Collider>(), this.GetComponent<Collider>());
                // The projectile ignores every soldier on its own side and, when mounted, the
                // spawn area and all colliders on the host tower.
                if (isPlayer)
                {
                    foreach(Soldier s in battle.playerSoldierList)
                    {
                        Physics.IgnoreCollision(projectilePool[projectileIndex].GetComponent<Collider>(), s.GetComponent<Collider>());
                    }
                }
                else
                {
                    foreach (Soldier s in battle.enemySoldierList)
                    {
                        Physics.IgnoreCollision(projectilePool[projectileIndex].GetComponent<Collider>(), s.GetComponent<Collider>());
                    }
                }
                if (isTowerMounted && mountedSpawnArea && mountedSpawnArea.isActiveAndEnabled)
                {
                    Physics.IgnoreCollision(projectilePool[projectileIndex].GetComponent<Collider>(), mountedSpawnArea.GetComponent<Collider>());
					Collider[] towerColliders = mountedSpawnArea.containingTower.GetComponents<Collider>();
					foreach (Collider tc in towerColliders) {
						Physics.IgnoreCollision (projectilePool [projectileIndex].GetComponent<Collider> (), tc);
					}
                }
                // The index advances only after a launch; if the target was lost or the soldier
                // died, the same slot is armed again next time.
                projectileIndex++;
                projectileIndex %= projectilePoolSize;
            }
            isFiring = false;
        }
    }

    /// <summary>
    /// Turns this soldier into a static UI portrait. It disables or destroys navigation, bot
    /// control and collider, then sizes the model to 1.4 times the parent's y scale; a 2-unit tall
    /// collider under a parent of scale 1 is scaled by 0.7.
    /// </summary>
    public void MakeIcon(Transform parent, bool showMeter)
    {
        this.name += "Icon";
        Utilities.ChangeLayerRecursive(gameObject, LayerMask.NameToLayer("UI"));
        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<NavMeshAgent>().enabled = false;
        GetComponent<SoldierBotControl>().enabled = false;
        Destroy(GetComponent<SoldierBotControl>());
        this.meter.SetActive(showMeter);
        GetComponent<Animator>().updateMode = AnimatorUpdateMode.Normal;

        this.transform.position = parent.position;
        // Faces the camera side at 180 degrees, turned 40 degrees one way for the player and the
        // other way for the enemy.
        this.transform.eulerAngles = new Vector3(0, 180, 0);
        if (isPlayer)
        {
            this.transform.eulerAngles -= new Vector3(0, 40, 0);
        }
        else
        {
            this.transform.eulerAngles += new Vector3(0, 40, 0);

        }

        var bound = GetComponent<Collider>().bounds;
        float targetSize = parent.localScale.y * 1.4f;
        float scale = targetSize / bound.size.y;
        transform.localScale *= scale;

        // Bounds are read again after scaling; the shift puts the collider centre level with the
        // parent and moves the icon 0.5 back in z.
        bound = GetComponent<Collider>().bounds;
        float distanceToCenter = bound.center.y - transform.position.y;
        transform.position -= new Vector3(0, distanceToCenter, 0.5f);
        GetComponent<Collider>().enabled = false;
        Destroy(GetComponent<Collider>());
        transform.parent = parent;
        this.enabled = false;
    }

    /// <summary>
    /// Ends a withdrawal at once: the soldier goes back to the battle's queue, is deactivated with
    /// its meter, and loses the withdrawing flag.
    /// </summary>
    public void DoImmediateWithdraw()
    {
        battle.ReturnToQueue(this);
        this.gameObject.SetActive(false);
        meter.SetActive(false);
        isWithdrawing = false;
    }

    /// <summary>
    /// State and flag are set before FindNewTarget so the start location becomes the target.
    /// Mounted soldiers leave immediately instead of walking.
    /// </summary>
    public void BeginWithdraw()
    {
        state = State.Withdraw;
        //
        isWithdrawing = true;
        FindNewTarget();
        if (isTowerMounted)
        {
            DoImmediateWithdraw();
        }
    }

    public void CancelWithdraw()
    {
        if (isPlayer)
        {
            BattleManager.instance.CancelPlayerWithdraw();
        }
        isWithdrawing = false;
        FindNewTarget();
    }

    /// <summary>
    /// The particles are detached before deactivation because deactivating a GameObject also
    /// deactivates its children, which would stop the effect.
    /// </summary>
    public override void DoDeath(bool doTeamTransfer=true)
    {
        // if we die, no chance of retreating.
        isWithdrawing = false;

        deathParticles.transform.parent = null;
        deathParticles.Play();
        this.gameObject.SetActive(false);
        meter.SetActive(false);
        battle.RegisterKill(this);
    }

    /// <summary>
    /// Links soldier and spawn area both ways and turns off navigation; UpdateRangedAttackerState
    /// takes over placement from here.
    /// </summary>
    public void MountToTower(SpawnArea spawnAreaToMountOn)
    {
        mountedSpawnArea = spawnAreaToMountOn;
        mountedSpawnArea.mountedSoldier = this;
        isTowerMounted = true;
        this.GetComponent<NavMeshAgent>().enabled = false;
    }

    public void SetTarget(GameObject newTarget)
    {
        this.target = newTarget;
    }

    private void OnCollisionEnter(Collision info)
    {
        HandleCollision(info.collider);
    }

    private void OnCollisionStay(Collision info)
    {
        HandleCollision(info.collider);
    }
    /// <summary>
    /// Shared by collision enter, collision stay and trigger stay, so each physics step of contact
    /// refreshes melee contact time. Enemy contact makes both sides target each other and attack;
    /// friendly contact may mount the soldier on its side's tower.
    /// </summary>
    private void HandleCollision(Collider otherCollider)
    {
        var damageable          = otherCollider.gameObject.GetComponent<DamageableObject>();
        Soldier otherSoldier    = otherCollider.gameObject.GetComponent<Soldier>();

        if (damageable)
        {
            if (damageable.tag != this.gameObject.tag)
            {
                // Check for destructible settlements
                Settlement settlement = damageable.GetComponent<Settlement>();
                // A settlement counts only when it is the one this side is meant to attack; any
                // other settlement is ignored.
                if (settlement != null)
                {
                    // If the soldier is from the player's army, check that the
                    // opponent's settlement and the target settlement match
                    if (isPlayer)
                    {
                        if (settlement != SettlementOutput.targetOpponentSettlement)
                        {
                            return;
                        }
                    }
                    // Otherwise, check that the player's settlement and the
                    // target settlement match
                    else
                    {
                        int highestActiveSiteIndex = CapGameManager.GetHighestPlayerActiveSiteIndex();
                        GameObject highestActiveSite = CapGameManager.GetActiveBuildingAtSite(highestActiveSiteIndex, false);
                        if (settlement.gameObject != highestActiveSite)
                        {
                            return;
                        }
                    }
                }

                if (isWithdrawing)
                {
                    return;
                }
                lastTargetContactTime = Time.time;

                target = damageable.gameObject;
                if (otherSoldier)
                {
                    // The touched enemy soldier turns on this soldier too, so a contact becomes a
                    // mutual fight.
                    otherSoldier.target = this.gameObject;
                }
                if (type == Type.HandToHand)
                {
                    state = State.AttackingHandToHand;
                }
                else
                {
                    state = State.AttackingProjectile;
                }
            }
            else
            {
                // Friendly soldiers are ignored; only friendly towers matter here.
                if (otherSoldier)
                {
                    return;
                }
                BattleTower tower = damageable.GetComponent<BattleTower>();
                if (!isTowerMounted && tower != null)
                {
                    foreach (SpawnArea area in tower.spawnAreas)
                    {
                        if (!area.isAreaOccupied)
                        {
                            // Archers mount only archer towers and wizards only wizard towers,
                            // taking the first unoccupied spawn area and snapping onto it.
                            if (type == Type.Archer && tower.type == BattleTower.Type.ArcherTower ||
                                type == Type.Wizard && tower.type == BattleTower.Type.WizardTower)
                            {
                                transform.position = area.transform.position;
                                MountToTower(area);
                                return;
                            }
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Stops the bot and holds the Paused state for a random 0.1 to 1 s, after which FixedUpdate
    /// resumes.
    /// </summary>
    private void DoPause()
    {
        botControl.Stop();
        state = State.Paused;
        this.pauseUntilTime = Time.time + Random.Range(0.1f, 1f);
    }

    public void OnTriggerStay(Collider collider)
    {
        HandleCollision(collider);
    }

    /// <summary>
    /// Reads a soldier's data file by zero-based index (index 0 reads SoldierData1). Carriage
    /// returns are stripped and empty lines dropped, so line numbers count only non-empty lines.
    /// </summary>
    private static string[] GetDataFileLines(int index)
    {
        TextAsset textFile = Resources.Load("Soldiers/SoldierData" + ((index + 1))) as TextAsset;
        string textFromFile = textFile.text.Replace("\r", string.Empty);
        return textFromFile.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

    }
    public static Texture GetIconTexture(int index)
    {
        return Resources.Load("Soldiers/SoldierIcon" + ((index + 1))) as Texture;

    }
    /// <summary>
    /// The second non-empty line of the data file is the display name.
    /// </summary>
    public static string GetName(int index)
    {
        string[] lines = GetDataFileLines(index);
        return lines[1];
    }

    /// <summary>
    /// The first non-empty line names the prefab under Soldiers; the new instance gets soldierIndex
    /// set so its modifier lookups use this index.
    /// </summary>
    public static Soldier LoadInstance(int index)
    {
        string[] lines = GetDataFileLines(index);
        string prefabName = lines[0];
        GameObject prefab = LoadPrefab(prefabName);
        GameObject soldierObject = (GameObject)Instantiate(prefab);
        soldierObject.GetComponent<Soldier>().soldierIndex = index;
        return soldierObject.GetComponent<Soldier>();
    }
    public static GameObject LoadPrefab(string prefabName)
    {
        return Resources.Load("Soldiers/" + prefabName) as GameObject;
    }
}
