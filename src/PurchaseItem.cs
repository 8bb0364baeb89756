/*
 * Displays one store entry and sends buy taps to a rating prompt, a Kongregate purchase or a
 * Unibiller purchase, in that order of priority.
 */
using UnityEngine;

public class PurchaseItem : MonoBehaviour {
	public PurchaseItem() {}
	
	public string cost;
	public string iapId;
	public string title;
	public string description;
	public string description2;
	public GameObject icon;
	public GameObject kredsIcon;
	public ButtonIn3D buyButton;
	
	public TextMesh nameIndicator;
	public TextMesh descriptionIndicator;
	public TextMesh description2Indicator;
	public TextMesh costIndicator;

	/// <summary>
	/// When set, a caller must invoke HandleBuyButtonTap itself.
	/// </summary>
	public bool ignoreBuyButtonInUpdate;
	public string baseDescription {
		get;
		private set;
	}
	public string baseDescription2 {
		get;
		private set;
	}
	public string baseCost {
		get;
		private set;
	}

	/// <summary>
	/// Keeps the starting description and cost as read-only copies, even if the public fields are
	/// changed later.
	/// </summary>
	void Awake() {
		baseDescription = description;
		baseDescription2 = description2;
		baseCost = cost;
	}
	
	bool isRatingItem {
		get {
			// Case-insensitive, so "Rate" and "RATE" also mark the rating entry.
			return iapId.ToLower() == "rate";
		}
	}
	
	void Update() {
		nameIndicator.text = title;
		descriptionIndicator.text = description;
		if (description2Indicator) {
			description2Indicator.text = description2;
		}

		// Once the app has been rated, the rating entry hides its buy button and its cost label is
		// no longer written.
		if (isRatingItem && UniRate.Instance.ratedAnyVersion) {
			buyButton.gameObject.SetActive(false);
		} else if (Kongregate.isKongregateConnected || Kongregate.instance.spoofMode) {
			kredsIcon.SetActive(true);
			costIndicator.text = cost;
		} else {
			kredsIcon.SetActive(false);
			costIndicator.text = cost;
		}
		
		if (!ignoreBuyButtonInUpdate && buyButton.IsTapped()) {
			HandleBuyButtonTap();
		}
	}
	
	/// <summary>
	/// Uses the same priority as Update: rating first, then a connected or spoofed Kongregate
	/// session, otherwise Unibiller with the item's iapId.
	/// </summary>
	public void HandleBuyButtonTap() {
		if (isRatingItem) {
			UniRate.Instance.PromptIfNetworkAvailable();
		} else if (Kongregate.isKongregateConnected || Kongregate.instance.spoofMode) {
			Kongregate.instance.PurchaseKongregateItem(iapId);
		} else {
			Unibiller.initiatePurchase(iapId, string.Empty);
		}
	}
}
