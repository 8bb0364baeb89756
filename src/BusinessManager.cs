/*
 * Drives one purchasable manager card. Load parses its comma-separated record, gives it a running
 * position among cards of the same type and picks its icon texture, and Start fills the labels.
 * Update hides the card once it is bought, shows the buy button only when the price is covered,
 * and hands a tap to CapGameManager.BuyManager. CheaperBusiness cards are priced in active
 * investors and RunBusiness cards in money.
 */
using UnityEngine;
using AltaNix;

public class BusinessManager : MonoBehaviour {
	
	public enum Type { RunBusiness, CheaperBusiness }
	public Type type = Type.RunBusiness;
	
	public GameObject icon;
	public ButtonIn3D buyButton;
	public TextMesh nameIndicator;
	public TextMesh descriptionIndicator;
	public TextMesh costIndicator;
	
	public string description { get; private set; }
	public double cost { get; private set; }
	public int targetEnterprise { get; private set; }
	public double modifier { get; private set; }

	public bool isPurchased { get; private set; }
	public int indexWithinType { get; private set; }
	public int index { get; private set; }

    public bool isInvestorUpgrade { get { return type == Type.CheaperBusiness; } }

    /// <summary>
    /// Counts how many cards of each type have been loaded, with one slot per enum value. Load
    /// reads and bumps the count, so Reset must run before cards are loaded again or
    /// indexWithinType continues from the old counts.
    /// </summary>
    static int[] typeIndexes = new int[System.Enum.GetNames(typeof(Type)).Length];

	
	void Start () {
		buyButton = CapUtility.FindComponentInTransform<ButtonIn3D>(transform, "BuyButton");
		
		icon = transform.Find("IconButton").gameObject;
		nameIndicator = CapUtility.FindComponentInTransform<TextMesh>(transform, "NameIndicator");
		descriptionIndicator = CapUtility.FindComponentInTransform<TextMesh>(transform, "DescriptionIndicator");
		costIndicator = CapUtility.FindComponentInTransform<TextMesh>(transform, "CostIndicator");
		
		nameIndicator.text = name;
		descriptionIndicator.text = description;

		
        if (isInvestorUpgrade) {

            costIndicator.text = CapUtility.NumberToNamedString(cost, true) + " " + CapGameManager.investorsOverlay.investorTitle + "s";
        }
        else {
			costIndicator.text = CapGameManager.instance.currencySymbol + CapUtility.NumberToNamedString(cost);
		}






	}


    /// <summary>
    /// Only clears the flag. It does not reactivate a card that Update has already deactivated.
    /// </summary>
    public void Clear() {
        isPurchased = false;
	}

    public static void Reset() {
        for (int i = 0; i < typeIndexes.Length; i++) {
			typeIndexes[i] = 0;
		}
	}
	
	void Update () {
		if (isPurchased) {
			gameObject.SetActive(false);
			return;
		}
		
		// Hidden first on every call and shown again below only if the price is covered, so the
		// button follows the current balance.
		buyButton.gameObject.SetActive(false);


        if (isInvestorUpgrade) {
            if (cost <= CapGameManager.activeInvestors) {
                buyButton.gameObject.SetActive(true);
            }
        }
        else if (cost <= CapGameManager.money) {
            buyButton.gameObject.SetActive(true);
        }

        if (buyButton.IsTapped(false)) {
            // Investor-priced upgrades costing more than a tenth of active investors need
            // confirmation first. For example, with 1000 investors a cost of 150 exceeds 100 and
            // opens the overlay, which is given DoConfirmedBuy as its callback.
            if (isInvestorUpgrade && cost > CapGameManager.activeInvestors * 0.1f) {
                ViewManager.instance.fullscreenConfirmationOverlay.ShowConfirmation(string.Empty, "This share upgrade will take more then\n10% of your total shares, which can\n make progression slower.", false, DoConfirmedBuy);
            }
            else {
			    CapGameManager.BuyManager(this, true);
            }
		}

    }

    void DoConfirmedBuy() {
        CapGameManager.BuyManager(this, true);
    }

    public void SetPurchased() {
        isPurchased = true;
	}
	
	public void Load(int index, string data) {

		string[] words = data.Split(new char[] { ',' });
		
		name = words[0];
		description = words[1];
        cost = System.Convert.ToDouble(words[2]);
		
		type = (Type)System.Convert.ToInt32(words[3]);
		targetEnterprise = System.Convert.ToInt32(words[4]);

        modifier = System.Convert.ToDouble(words[5]);

        indexWithinType = typeIndexes[(int)type];
        typeIndexes[(int)type]++;

        // Falls back to Manager0 when no texture exists for this index. If that is also missing,
        // the icon keeps its current texture.
        Texture managerTexture = Resources.Load("Managers/Manager" + index) as Texture;
        if (managerTexture == null) // prevents null textures being set when image hasnt been made yet
        {
            managerTexture = Resources.Load("Managers/Manager0") as Texture;
        }

        if (managerTexture)
        {

            icon.GetComponent<Renderer>().material.mainTexture = managerTexture;
        }
        

        switch (type)
        {
            case Type.RunBusiness:
                if (description == string.Empty) {
                    description = "Runs the " + CapGameManager.instance.enterprises[targetEnterprise].name + " for you!";
                }
                break;
            case Type.CheaperBusiness:
                if (description == string.Empty) {
                    // modifier is shown as a percentage, so 25 gives "Makes <enterprise> 25%
                    // cheaper!".
                    description = "Makes " + CapGameManager.instance.enterprises[targetEnterprise].name + " " + modifier + "% cheaper!";
                }
                break;
        }
	}
	
	public override string ToString()
	{
		return name + " - " + description + " - " + cost + " - " + type + " - " + targetEnterprise + " - " + modifier;
	}
}
