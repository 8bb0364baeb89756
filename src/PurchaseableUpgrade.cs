using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A battle upgrade bought with money or, when the money is short, through its store item
/// (purchaseOverlay). Soldier stat upgrades write BattleManager's modifiers for their target
/// soldier and can be turned off and on again; the others add attack slots or unlock auto-deploy.
/// Every loaded upgrade is in upgradeList, which Reset empties before a new scene loads its own.
/// </summary>
public class PurchaseableUpgrade : Upgrade
{
	public enum Type { SoldierAttackDamage, SoldierHealthPoints, SoldierTrainingTime, SoldierCost, SoldierIncreaseAttackSlots, BuildingUnlockAutoDeploy }
	public Type type;

	public ButtonIn3D onButton;
	public ButtonIn3D offButton;
	public PurchaseItem purchaseOverlay;

	public static List<PurchaseableUpgrade> upgradeList = new List<PurchaseableUpgrade>();
	public static PurchaseableUpgrade selectedIapUpgrade;

	static int[] typeIndexes = new int[System.Enum.GetNames(typeof(Type)).Length];

	/// <summary>
	/// An upgrade that is turned off stays purchased but its modifier is taken back.
	/// </summary>
	public bool isOn { get; private set; }

	/// <summary>
	/// The stat upgrades of a soldier; changing them clears that soldier's trained units.
	/// </summary>
	public bool typeSupportsOnOff {
		get { return type == Type.SoldierAttackDamage || type == Type.SoldierHealthPoints || type == Type.SoldierTrainingTime || type == Type.SoldierCost; }
	}

	protected virtual int iapUpgradeUsesAvailable { get { return 0; } }

	protected virtual string turnOnOffConfirmText { get { return string.Empty; } }

	protected virtual void ClearTrainedUnitsOfThisType() {}

	public virtual void ActivateSelectedIapUpgrade() {}

	public static void Reset()
	{
		upgradeList.Clear();
		selectedIapUpgrade = null;
		for (int i = 0; i < typeIndexes.Length; i++) {
			typeIndexes[i] = 0;
		}
	}

	/// <summary>
	/// One upgrade per data line after the header, as CapGameManager loads its upgrades.
	/// </summary>
	public static void LoadUpgradeData(string resource, GameObject template, GameObject container, bool showDebug)
	{
		TextAsset data = Resources.Load(resource) as TextAsset;
		if (data == null) {
			Debug.LogError("PurchaseableUpgrade LoadUpgradeData unable to load file: " + resource);
			return;
		}

		string[] lines = data.text.Split('\n');
		for (int i = 1; i < lines.Length; i++) {
			lines[i] = CapUtility.CleanDataLine(lines[i]);
			if (lines[i] == string.Empty) continue;

			GameObject item = (GameObject)Instantiate(template);
			PurchaseableUpgrade upgrade = item.GetComponent<PurchaseableUpgrade>();
			upgrade.Load(lines[i]);
			upgrade.transform.parent = container.transform;
			upgradeList.Add(upgrade);

			if (showDebug) Debug.Log("Battle upgrade added: " + upgrade.name);
		}
	}

	/// <summary>
	/// Comma-separated name, description, cost, type index, target and modifier, as CapGameUpgrade
	/// reads them.
	/// </summary>
	public override void Load(string data)
	{
		string[] words = data.Split(',');
		name = words[0];
		description = words[1];
		cost = System.Convert.ToDouble(words[2]);
		type = (Type)System.Convert.ToInt32(words[3]);
		target = System.Convert.ToInt32(words[4]);
		modifier = System.Convert.ToInt32(words[5]);
		indexWithinType = typeIndexes[(int)type];
		typeIndexes[(int)type]++;

		if (type != Type.SoldierIncreaseAttackSlots) {
			icon.GetComponent<Renderer>().material.mainTexture = Soldier.GetIconTexture(target);
		}
	}

	void Update()
	{
		if (isPurchased && !typeSupportsOnOff) {
			gameObject.SetActive(false);
			return;
		}

		buyButton.gameObject.SetActive(!isPurchased && cost <= CapGameManager.money);
		onButton.gameObject.SetActive(isPurchased && !isOn);
		offButton.gameObject.SetActive(isPurchased && isOn);

		if (buyButton.gameObject.activeSelf && buyButton.IsTapped()) {
			Buy(true);
		}
		else if ((onButton.gameObject.activeSelf && onButton.IsTapped()) || (offButton.gameObject.activeSelf && offButton.IsTapped())) {
			ViewManager.instance.fullscreenConfirmationOverlay.ShowConfirmation(string.Empty, turnOnOffConfirmText, false, ToggleOnOff);
		}

		// The store item of an unaffordable upgrade uses a purchase already made, or asks for one.
		if (purchaseOverlay && purchaseOverlay.gameObject.activeInHierarchy) {
			purchaseOverlay.ignoreBuyButtonInUpdate = true;
			if (purchaseOverlay.buyButton.IsTapped()) {
				selectedIapUpgrade = this;
				if (iapUpgradeUsesAvailable > 0) {
					ActivateSelectedIapUpgrade();
				} else {
					purchaseOverlay.HandleBuyButtonTap();
				}
			}
		}
	}

	/// <summary>
	/// With deductCost the upgrade must be affordable and is paid for; without it (a saved or store
	/// purchase) it is granted.
	/// </summary>
	public void Buy(bool deductCost)
	{
		if (isPurchased) return;
		if (deductCost && !CapGameManager.SpendMoney(cost)) return;

		SetPurchased();
		isOn = true;
		Apply(BattleManager.playerModifiers, 1);
		CapGameManager.ScheduleSave();
	}

	/// <summary>
	/// After an investor reset the enemy gets the same advantage.
	/// </summary>
	public void ShareWithEnemy()
	{
		if (typeSupportsOnOff) {
			Apply(BattleManager.enemyModifiers, 1);
		}
	}

	void ToggleOnOff()
	{
		ClearTrainedUnitsOfThisType();
		isOn = !isOn;
		Apply(BattleManager.playerModifiers, isOn ? 1 : -1);
		CapGameManager.ScheduleSave();
	}

	/// <summary>
	/// A modifier of 20 makes attack and health 20% higher and training time and cost 20% lower;
	/// direction -1 takes the same factor back.
	/// </summary>
	void Apply(Soldier.Modifiers modifiers, int direction)
	{
		double up = System.Math.Pow(1 + modifier / 100.0, direction);
		double down = System.Math.Pow(1 - modifier / 100.0, direction);
		switch (type) {
		case Type.SoldierAttackDamage:
			modifiers.attackDamageModifierArray[target] *= up;
			break;
		case Type.SoldierHealthPoints:
			modifiers.healthPointsModifierArray[target] *= up;
			break;
		case Type.SoldierTrainingTime:
			modifiers.trainingTimeModifierArray[target] *= down;
			break;
		case Type.SoldierCost:
			modifiers.soldierCostModifierArray[target] *= down;
			break;
		case Type.SoldierIncreaseAttackSlots:
			for (int i = 0; i < modifier; i++) {
				BattleManager.instance.AddGroundUnitButton();
			}
			break;
		}
	}

	/// <summary>
	/// "type-index-on|" for each purchased upgrade.
	/// </summary>
	public static string SerializePurchasedUpgrades()
	{
		string result = string.Empty;
		foreach (PurchaseableUpgrade upgrade in upgradeList) {
			if (upgrade.isPurchased) {
				result += (int)upgrade.type + "-" + upgrade.indexWithinType + "-" + upgrade.isOn + "|";
			}
		}
		return result;
	}

	public static void DeserializePurchasedUpgrades(string data)
	{
		foreach (string entry in data.Split('|')) {
			if (entry == string.Empty) continue;

			string[] parts = entry.Split('-');
			Type type = (Type)System.Convert.ToInt32(parts[0]);
			int indexWithinType = System.Convert.ToInt32(parts[1]);
			PurchaseableUpgrade upgrade = upgradeList.Find(u => u.type == type && u.indexWithinType == indexWithinType);
			if (upgrade == null) {
				Debug.LogError("DeserializePurchasedUpgrades: upgrade not found - " + entry);
				continue;
			}

			upgrade.Buy(false);
			if (parts.Length > 2 && !bool.Parse(parts[2])) {
				upgrade.isOn = false;
				upgrade.Apply(BattleManager.playerModifiers, -1);
			}
		}
	}
}
