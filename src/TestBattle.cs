/*
 * Starts a battle from a fixed data string when its own 3D button is tapped. The tower arrays are
 * hidden from the inspector, so they must be set from code.
 */
using UnityEngine;
using AltaNix;

public class TestBattle : MonoBehaviour {

	BattleManager battle;

	[HideInInspector]
	public BattleTower[] playerTowers;
	[HideInInspector]
	public BattleTower[] enemyTowers;

	void Start () {
		battle = FindObjectOfType<BattleManager>();
	}
	

	void Update () {
		if (GetComponent<ButtonIn3D>().IsTapped(false))
		{
			battle.StartBattle(GenerateTestBattleData(), playerTowers, enemyTowers, enemyTowers[0], false);
		}
	}

	string GenerateTestBattleData()
	{
		// Player and enemy soldier lines sit between their headers and ENDLIST and use
		// dash-separated fields. Only the third field varies here.
		string data = 
			"attackTimer-0\n" + 
			"PLAYERS\n" + 
			"BarbarianSoldier-true-" + 99 + "-false-10-0\n" +
			"ArcherSoldier-true-" + 0 + "-false-10-0\n" +
			"KnightSoldier-true-" + 99 + "-false-10-0\n" +
			"WizardSoldier-true-" + 1 + "-false-10-0\n" +
			"ENDLIST\n" + 
			"ENEMIES\n" +
			"GoblinSoldier-true-" + 50 + "-false-10-0\n" + 
			"YetiGiant-true-" + 0 + "-false-10-0\n"+
			"SwampySoldier-true-" + 0 + "-false-10-0\n" +
			"EvilWizardSoldier-true-" + 0 + "-false-10-0\n" + 
			"ENDLIST\n";
		return data;
	}

}
