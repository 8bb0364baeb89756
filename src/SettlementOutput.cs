using UnityEngine;

/// <summary>
/// The targeted opponent for battle, the sibling of CompetitorOutput: the settlement of the
/// targeted competitor, whose army fills the enemy queues when the target moves on.
/// </summary>
public class SettlementOutput : MonoBehaviour
{
	public static SettlementOutput instance { get; private set; }

	public bool enemyQueuesNeedPopulation;

	public static Settlement targetOpponentSettlement {
		get {
			if (CapGameManager.instance == null || CompetitorOutput.targetCompetitor == null) return null;
			GameObject building = CapGameManager.GetActiveBuildingAtSite(Competitor.targetCompetitorIndex, true);
			return building ? building.GetComponent<Settlement>() : null;
		}
	}

	void Awake()
	{
		instance = this;
	}

	public void TargetNextCompetitor(bool populateEnemyQueues)
	{
		Competitor.IncrementTarget();
		enemyQueuesNeedPopulation = populateEnemyQueues;
	}

	void Update()
	{
		if (enemyQueuesNeedPopulation && CapGameManager.isLoaded && !BattleManager.instance.isBattleUnderway && targetOpponentSettlement) {
			string[] lines = targetOpponentSettlement.GetEnemyPopulationData().Split('\n');
			int index = 0;
			BattleManager.instance.AssignEnemyQueues(lines, ref index);
			enemyQueuesNeedPopulation = false;
			CapGameManager.ScheduleSave();
		}
	}
}
