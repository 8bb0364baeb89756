/*
 * Defines a purchasable upgrade that is built from one comma-separated data line, shown with its
 * price, and bought with either cash or investors depending on its type. Load parses the line,
 * picks the icon texture and a default description, and numbers each upgrade within its type
 * through a shared static counter; Reset clears those counters before a fresh set is loaded. Init
 * formats the cost text and places the currency icon. Update is called each frame: it hides the
 * upgrade once purchased, shows the buy button only when the upgrade is affordable, and routes a
 * tap to CapGameManager.BuyUpgrade, asking for confirmation first on large investor purchases.
 */
using UnityEngine;

public class CapGameUpgrade : Upgrade {
	public enum Type { Cash_EnterpriseProfits, Cash_AllProfits, Cash_InvestorModifier, Investor_AllProfits, Investor_InvestorModifier }
	public Type type;
	/// <summary>
	/// One counter per Type value, shared by every instance; Load hands out the current count as
	/// indexWithinType, so the third upgrade loaded for a type gets index 2.
	/// </summary>
	protected static int[] typeIndexes = new int[System.Enum.GetNames(typeof(Type)).Length];

	/// <summary>
	/// Investor upgrades are paid from active investors, and all other upgrades from money.
	/// </summary>
	public bool isInvestorUpgrade {get{return type == Type.Investor_AllProfits || type == Type.Investor_InvestorModifier;}}

	public static Texture profitTexture{get; private set;}
	public static Texture investorTexture{get; private set;}
	public override void Init() {
		buyButton.gameObject.SetActive(false);
		if (isInvestorUpgrade) {
			costIndicator.text = CapUtility.NumberToNamedString(cost, true) + " " + CapGameManager.investorsOverlay.investorTitle + "s" ;
		}
		else {
			costIndicator.text = CapGameManager.instance.currencySymbol + CapUtility.NumberToNamedString(cost);
		}

		if (currencyIcon) {
			if (type == Type.Investor_AllProfits || type == Type.Investor_InvestorModifier){
				currencyIcon.gameObject.SetActive(false);
			}
			else {
				currencyIcon.transform.position = costIndicator.transform.position;
				// Moves the icon left by the half-width of the cost text's renderer bounds, so it
				// sits at the text's left edge instead of its centre.
				currencyIcon.transform.position -=  new Vector3(costIndicator.GetComponent<Renderer>().bounds.extents.x, 0,0);
			}
		}
	}

	/// <summary>
	/// Call this before reloading upgrades; otherwise indexWithinType continues from the previous
	/// load's counts.
	/// </summary>
	public static void Reset() {
		for (int i = 0; i < typeIndexes.Length; i++) {
			typeIndexes[i] = 0;
		}
	}

	// Update is called once per frame
	void Update () {
		if (isPurchased) {
			gameObject.SetActive(false);
			return;
		}

		buyButton.gameObject.SetActive(false);
		// The button is switched off first and re-enabled only when the matching resource covers
		// the cost, so it reflects affordability every frame.
		if (isInvestorUpgrade && cost <= CapGameManager.activeInvestors) {
			buyButton.gameObject.SetActive(true);
		}
		else if (!isInvestorUpgrade && cost <= CapGameManager.money) {
			buyButton.gameObject.SetActive(true);
		}

		if (buyButton.IsTapped()) {
			// With 100 active investors, a cost of 15 is above 10 and opens the confirmation; the
			// purchase then runs through DoConfirmedBuy.
			if (isInvestorUpgrade && cost > CapGameManager.activeInvestors * 0.1f) {
				ViewManager.instance.fullscreenConfirmationOverlay.ShowConfirmation("","This share upgrade will take more then\n10% of your total shares, which can\n make progression slower.", false, DoConfirmedBuy);
			}
			else {
				CapGameManager.BuyUpgrade(this);
			}
		}
	}

	void DoConfirmedBuy() {
		CapGameManager.BuyUpgrade(this);
	}

	public override void Load (string data) {
		if (profitTexture == null) {
			profitTexture = Resources.Load("ProfitUpgrade") as Texture;
		}

		if (investorTexture == null) {
			investorTexture = Resources.Load("InvestorUpgrade") as Texture;
		}
		// Fields are name, description, cost, type index, target, modifier, for example
		// "X,,1000,1,0,3" gives Cash_AllProfits with the default description "All profits X 3!".
		// Because of the split, a description cannot contain commas.
		string[] splitData = data.Split(new char[]{','});
		name = splitData[0];
		description = splitData[1];
		try {
			cost = System.Convert.ToDouble(splitData[2]);
		}
		catch (System.FormatException) {
			Debug.LogError("Upgrade::Load() cost format unreadable: '" + splitData[2] + "' \ndata string '" + data + "'");
			// A bad cost stops loading here, leaving type, target, modifier and the type counter
			// unchanged.
			return;
		}
		type = (Type) System.Convert.ToInt32(splitData[3]);
		target = System.Convert.ToInt32(splitData[4]);
		modifier = System.Convert.ToInt32(splitData[5]);
		indexWithinType = typeIndexes[(int) type];
		typeIndexes[(int)type]++;

		switch(type) {
		case Type.Cash_EnterpriseProfits:
			icon.GetComponent<Renderer>().material.mainTexture = CapGameManager.instance.enterprises[target].iconTexture;
			// An empty description field is replaced by text built from the type, the target and
			// the modifier.
			if (description == string.Empty) {
				description = "Profits of " + CapGameManager.instance.enterprises[target].name + " X " + modifier + "!";
			}
			break;
		case Type.Cash_AllProfits:
			icon.GetComponent<Renderer>().material.mainTexture = profitTexture;
			if (description == string.Empty) {
				description = "All profits X " + modifier + "!";
			}
			break;
		case Type.Cash_InvestorModifier:
			icon.GetComponent<Renderer>().material.mainTexture = investorTexture;
			if (description == string.Empty) {
				description = CapGameManager.investorsOverlay.investorTitle + " bonus increased by " + modifier + "%!";
			}
			break;
		case Type.Investor_AllProfits:
			icon.GetComponent<Renderer>().material.mainTexture = profitTexture;
			if (description == string.Empty) {
				description = "All profits X " + modifier + "!";
			}
			break;
		case Type.Investor_InvestorModifier:
			icon.GetComponent<Renderer>().material.mainTexture = investorTexture;
			if (description == string.Empty) {
				description = "Remaining " + CapGameManager.investorsOverlay.investorTitle + " bonus increased by " + modifier + "%!";
			}
			break;
		}
	}

	public override string ToString()
	{
		return name + " - " + description + " - " + cost + " - " + type + " - " + target + " - " + modifier;
	}
}
