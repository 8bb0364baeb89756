using UnityEngine;

public class EnemyAttackTimer : MonoBehaviour
{
    public EnergyBar attackMeter;
    public float attackTimerDuration;
    public float attackTimeAccumulator;
    
    private BattleManager battleManager;

    
	//-------------------------------------------------------------------------
    void Start()
	{
        battleManager = GetComponent<BattleManager>();
    }

	//-------------------------------------------------------------------------
    void Update()
	{
        // cheat key to force attack
        if (CapGameManager.instance && CapGameManager.instance.debugKeys && Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            attackTimeAccumulator = 0.0f;

            CapGameManager.ScheduleSave();
        }

        // Nothing advances until the game is loaded, but the debug reset above still works.
        if (CapGameManager.instance && !CapGameManager.isLoaded) return;

        attackMeter.percentageToDraw = attackTimeAccumulator / attackTimerDuration;

        if (battleManager.isBattleUnderway)
        {
            // Any player kill or an enemy win during a battle cancels the pending attack and hides
            // the meter.
            if (battleManager.towersDestroyedByPlayer > 0 || battleManager.soldiersDestroyedByPlayer > 0 || battleManager.hasEnemyWon)
            {
                attackTimeAccumulator = 0.0f;
                attackMeter.gameObject.SetActive(false);
            }
        }
        else
        {
            // The timer resets rather than pauses in each idle case, so the countdown starts over
            // from zero.
            if (battleManager.enemyGroundUnitsInQueues == 0)
            {
                // No troops, so hide the meter and pause the timer.
                attackTimeAccumulator = 0.0f;
                attackMeter.gameObject.SetActive(false);
            }
            else if (CompetitorOutput.areAllCompetitorsEliminated)
            {
                // No competitors are left for the enemy to attack, so hide the meter and pause the timer.
                attackTimeAccumulator = 0.0f;
                attackMeter.gameObject.SetActive(false);
            }
            else
            {
                // Only start the timer usin the enemy building SOL up until they have actually attacked a real building and taken it back.
                if (CapGameManager.instance && CapGameManager.GetHighestPlayerActiveSiteIndex() > 0 && !battleManager.hasEnemyRetakenSettlement)
                {
                    attackTimeAccumulator += Time.deltaTime;
                    attackMeter.gameObject.SetActive(true);
                }
                else
                {
                    attackTimeAccumulator = 0.0f;
                    attackMeter.gameObject.SetActive(false);
                }

                if (attackTimeAccumulator >= attackTimerDuration)
                {
                    attackTimeAccumulator = 0.0f;

                    // Attack the first competitor we find that has soldiers that haven't been destroyed,
                    // starting at the lowest level one this climb.
                    for (int siteIndex = 0; siteIndex < CapGameManager.instance.competitors.Count; siteIndex++)
                    {
                        if (CapGameManager.instance.competitors[siteIndex].quantity != 0 &&
                        !CapGameManager.instance.competitors[siteIndex].isDestroyed)
                        {
                            DoEnemyAttack(siteIndex);
                            break;
                        }
                    }
                }
            }
        }
	}

	//-------------------------------------------------------------------------
    public static void DoEnemyAttack(int competitorIndex)
    {
        GameObject target = CapGameManager.GetActiveBuildingAtSite(competitorIndex, true);
        // Assumes the competitor's building has at least one Settlement child; an empty result
        // throws.
        Settlement settlement = AltaNix.Utilities.FindChildrenOfType<Settlement>(target)[0];

        // The enemy always targets the player's highest active site.
        int targetIndex = CapGameManager.GetHighestPlayerActiveSiteIndex();
        GameObject building = CapGameManager.GetActiveBuildingAtSite(targetIndex, false);
        BattleManager.instance.AssembleForBattle(building.GetComponent<Settlement>(), settlement, null, true);       // don't do extra control, settlements handle that
    }
}
