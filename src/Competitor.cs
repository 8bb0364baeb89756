/*
 * Models one rival business that mirrors an enterprise by index and can be poached from or bought
 * out. DoFill charges the poach cost and starts a timed fill. UpdateCompetitor advances it each
 * frame, and once a whole unit accumulates, Deplete changes the head count and grants one unit of
 * the mirrored enterprise. Buyout pays the cost and starts a coroutine that marks the rival
 * destroyed and, five seconds later, grants one unit of the next enterprise. A static target
 * index, shared by all instances, tracks the rival currently faced. Load sets the index, name,
 * icon and starting numbers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Competitor : MonoBehaviour {

	/// <summary>
	/// Competitor names, read by the first Load and shared by every instance, with empty lines
	/// skipped. Entry n names the rival at index n.
	/// </summary>
	static List<string> nameList = null;

	public bool showDebug = false;

	public Material iconMaterial { get; private set; }

	private int mirroredEnterpriseIndex = 0;
	public CapEnterprise mirroredEnterprise {
		get { return CapGameManager.instance.enterprises[mirroredEnterpriseIndex];
		}
	}

	public CapEnterprise nextEnterprise {
		get {
			if (isLastCompetitor)
				return null;
			return CapGameManager.instance.enterprises[mirroredEnterpriseIndex + 1];
		}
	}

	public static int targetCompetitorIndex { get; private set; }

	public double fillAmount { get; private set; }

	public bool isFillRateSolid {
		get { return fillRate < 0.10f; }
	}

	public bool isFilling { get; private set; }
	public bool isTurboFilling { get; private set; }
	public bool isLastCompetitor {
		get { return mirroredEnterpriseIndex >= CapGameManager.instance.enterpriseCount - 1; }
	}

	public float marketValue = 0;
	public double depleteModifier = 1;
	/// <summary>
	/// Seconds one fill takes: 5 for index 0, 10 for index 1, and so on.
	/// </summary>
	public double fillRate { get { return (mirroredEnterpriseIndex + 1) * 5; } }
	public int startingPopulation { get; private set; }
	public int quantity  { get; private set; }
	/// <summary>
	/// Poach price. For a non-last rival it grows 0.9% for each head already poached: a
	/// startingCost of 60 with none taken gives 6 × 1.009 = 6.054. The last rival instead scales
	/// its mirrored enterprise cost by depleteModifier and 0.8.
	/// </summary>
	public double depleteCost {
		get {
			if (isLastCompetitor) {
				return depleteModifier * mirroredEnterprise.cost * 0.8f ;
			}
			else {
				int poachIndex = (startingPopulation - quantity);
				return ((nextEnterprise.startingCost / 10.0) * (System.Math.Pow(1.009f, (poachIndex + 1))));
			}
		}
	}

	/// <summary>
	/// Buyout price, for example next startingCost 60 at quantity 10 gives 660. For the last rival
	/// it is -1 when destruction is disallowed, and Buyout rejects that case before spending.
	/// </summary>
	public double cost {
		get {
			if (isLastCompetitor) {
				if (CapGameManager.instance.allowDestructionOfLastCompetitor)
					return (double)mirroredEnterprise.startingCost * (quantity + 1) * 10.0;
				return -1;
			}
			return (double)nextEnterprise.startingCost * (quantity + 1);
		}
	}

	public double GetCostForAmount(int buyAmountPerClick) {
		return cost;
	}

	public bool canAffordPoach {
		get {
			return (CapGameManager.money >= depleteCost);
		}
	}

	public bool canAffordHostileTakeover {
		get {
			return (CapGameManager.instance.allowDestructionOfLastCompetitor || !isLastCompetitor) && (CapGameManager.money >= cost);
		}
	}
	public bool isDestroyed { get; private set; }

	public void SetQuantity(int i) {
		quantity = i;
	}

	public void UpdateCompetitor(float timeDelta) {
		UpdateDepleteFillBar(timeDelta);
	}

	/// <summary>
	/// fillAmount counts toward one whole fill. With fillRate 5, a 0.1 s frame adds 0.02, or 0.04
	/// while turbo is set. Turbo clears after one frame, so it must be requested every frame to
	/// stay on.
	/// </summary>
	private void UpdateDepleteFillBar(float timeDelta) {
		if (isFilling) {
			double fillAmountThisFrame = timeDelta / fillRate;

			if (isTurboFilling) {
				fillAmountThisFrame *= 2;
				isTurboFilling = false;
			}
			fillAmount += fillAmountThisFrame;
		}

		// A whole unit triggers a single Deplete, and the bar restarts at zero, discarding any
		// overshoot. Filling stops, so another DoFill is needed.
		int fillAmountAsInt = Mathf.FloorToInt((float)fillAmount);
		if (fillAmountAsInt > 0) {
			Deplete();
			fillAmount -= fillAmountAsInt;
			fillAmount = 0;

			isFilling = false;
		}
	}

	public static void ResetAll() {
		targetCompetitorIndex = 0;
		foreach (Competitor competitor in CapGameManager.instance.competitors) {
			competitor.Reset();
		}
	}

	/// <summary>
	/// Starting head counts per rival index. Any index outside 0–9 keeps 25.
	/// </summary>
	public void Reset() {
		startingPopulation = 25;
		quantity = 25;
		switch (mirroredEnterpriseIndex) {
		case 0:
			startingPopulation = 10;
			quantity = 10;
			break;
		case 1:
			startingPopulation = 40;
			quantity = 40;
			break;
		case 2 :
			startingPopulation = 75;
			quantity = 75;
			break;
		case 3 :
			startingPopulation = 110;
			quantity = 110;
			break;
		case 4 :
			startingPopulation = 150;
			quantity = 150;
			break;
		case 5 :
			startingPopulation = 220;
			quantity = 220;
			break;
		case 6 :
			startingPopulation = 250;
			quantity = 250;
			break;
		case 7 :
			startingPopulation = 330;
			quantity = 330;
			break;
		case 8 :
			startingPopulation = 440;
			quantity = 440;
			break;
		case 9 :
			startingPopulation = 550;
			quantity = 550;
			break;
		}

		isDestroyed = false;
		fillAmount = 0;
		isFilling = false;
	}
	
	/// <summary>
	/// Brings a destroyed rival back, pulls the shared target down to this index if it had moved
	/// beyond it, and resets the population of that target.
	/// </summary>
	public void Restore() {
        if (isDestroyed) {
            isDestroyed = false;
            if (targetCompetitorIndex > mirroredEnterpriseIndex)
                targetCompetitorIndex = mirroredEnterpriseIndex;
            CapGameManager.instance.competitors[targetCompetitorIndex].Reset();
            ViewManager.ShowAchievementOverlay("Enemy Expansion!", "Your territory has been reduced!", iconMaterial.mainTexture);
            CapGameManager.ScheduleSave();
        }
	}

	private IEnumerator EliminateCompetitor() {
        if (!isDestroyed) {
            isDestroyed = true;
            CapGameManager.instance.DoDestructionParticles(targetCompetitorIndex);
            ViewManager.ShowAchievementOverlay("Hostile Takeover!", "Making room for expansion!", iconMaterial.mainTexture);
            yield return new WaitForSeconds(5);
            if (nextEnterprise != null) {
                ViewManager.ShowAchievementOverlay("New Business!", "Expanding into new products!", nextEnterprise.iconTexture);
                nextEnterprise.Buy(false);
            }
            CapGameManager.ScheduleSave();
        }
	}

	public bool Eliminate() {
        return Buyout(false);
    }

    /// <summary>
    /// Fails for a destroyed rival, for an undestroyable last rival, or when the cost can't be
    /// paid. Passing deductMoney false skips payment. On success the elimination coroutine starts,
    /// and its effects finish later.
    /// </summary>
    public bool Buyout(bool deductMoney = true) {
		if (isLastCompetitor && !CapGameManager.instance.allowDestructionOfLastCompetitor)
			return false;

		if (isDestroyed)
			return false;

		if (!deductMoney || CapGameManager.SpendMoney(cost)) {
			StartCoroutine(EliminateCompetitor());
			return true;
		}
		return false;
    }

	public void Deplete() {
			// The undestroyable last rival gains a head instead of losing one.
			if (isLastCompetitor && !CapGameManager.instance.allowDestructionOfLastCompetitor) {
				quantity += 1;
			}
			else {
				quantity -= 1;
			}

		mirroredEnterprise.Buy(false);

		CapGameManager.ScheduleSave();
	}

	public void DoTurboFill() {
		isTurboFilling = true;
	}

	/// <summary>
	/// Starts a fill only when heads remain, no fill is running and money strictly exceeds the
	/// poach cost. The cost is charged up front.
	/// </summary>
	public void DoFill() {
		if (quantity == 0) return;
		if (isFilling) return;
		if (depleteCost >= CapGameManager.money) return;
		
		CapGameManager.SpendMoney(depleteCost);
		isFilling = true;
	}

	public void Load(int target) {

		if (nameList == null) {
			nameList = new List<string>();
			TextAsset textAsset = Resources.Load("Competitors") as TextAsset;
			if (textAsset.text != string.Empty) {
				string[] lines = textAsset.text.Split('\n');
				foreach (string line in lines) {
					if (line != string.Empty)
						nameList.Add(line);
				}
			}
			else {
				Debug.LogError("Competitors text asset not found");
			}
		}


		mirroredEnterpriseIndex = target;
		name = nameList[target];
		if (showDebug) Debug.Log("RESOURCES.LOAD: LoadGrpahics()");

		// Icon materials are numbered from 1, so index 0 loads CompetitorMaterial1.
		iconMaterial = Resources.Load("Competitors/CompetitorMaterial"+ (target+1)) as Material;;
		Reset();
	}

	public void SetPopulation(int populationCount) {
		quantity = populationCount;
	}

	public void SetDestroyed() {
		SetPopulation(0);
		isDestroyed = true;
	}

	/// <summary>
	/// When the last rival can be destroyed, the target moves past the end. Otherwise it stops on
	/// the last rival, which stays as the final opponent.
	/// </summary>
	public static void SetTargetAllCompetitorsDefeated() {
		if (CapGameManager.instance.allowDestructionOfLastCompetitor)
			targetCompetitorIndex = CapGameManager.instance.competitors.Count;
		else
			targetCompetitorIndex = CapGameManager.instance.competitors.Count - 1;
	}

	public static void IncrementTarget() {
		targetCompetitorIndex += 1;
		CapGameManager.ScheduleSave();
	}
}
