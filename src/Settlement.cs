using UnityEngine;

/// <summary>
/// The headquarters on a BattleTower: an enterprise's building at a player site, or a
/// competitor's at a competitor site. Only the highest active settlement of each side takes part
/// in a battle.
/// </summary>
public class Settlement : MonoBehaviour
{
	public BattleTower battleTower { get { return GetComponent<BattleTower>(); } }

	/// <summary>
	/// The player's enterprise that owns this building, once it stands at its site.
	/// </summary>
	public CapEnterprise targetEnterprise { get; private set; }
	public bool isInitialized { get { return targetEnterprise != null; } }

	/// <summary>
	/// The player's settlement at the highest active site, or the targeted opponent's settlement.
	/// </summary>
	public bool isHighestActive {
		get {
			if (!battleTower.isPlayer) {
				return SettlementOutput.targetOpponentSettlement == this;
			}
			return CapGameManager.GetActiveBuildingAtSite(CapGameManager.GetHighestPlayerActiveSiteIndex()) == gameObject;
		}
	}

	void Update()
	{
		if (!isInitialized && battleTower.isPlayer && CapGameManager.isLoaded) {
			targetEnterprise = CapGameManager.FindEnterpriseFromBuilding(gameObject);
		}
	}

	/// <summary>
	/// Brings a fallen settlement back at full health.
	/// </summary>
	public void Restore()
	{
		battleTower.ResetHealth((float)battleTower.baseMaxHealthPoints);
		gameObject.SetActive(true);
	}

	/// <summary>
	/// The army that defends this settlement, as enemy training queue lines: it grows with the
	/// competitor's staff.
	/// </summary>
	public string GetEnemyPopulationData()
	{
		Competitor competitor = CapGameManager.FindCompetitorFromBuilding(gameObject);
		int staff = competitor ? competitor.quantity : 0;
		return "GoblinSoldier-true-" + Mathf.Max(1, staff / 3) + "-false-0-0\n" +
			"YetiGiant-true-" + (staff / 20) + "-false-0-0\n" +
			"SwampySoldier-true-" + (staff / 10) + "-false-0-0\n" +
			"EvilWizardSoldier-true-" + (staff / 20) + "-false-0-0\n" +
			"ENDLIST\n";
	}
}
