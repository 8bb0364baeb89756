using UnityEngine;

/// <summary>
/// An item of the upgrades list: its data (read by Load in the subclass), its buy button and
/// cost, name and description texts. Start shows the texts, then Init sets up the rest.
/// </summary>
public class Upgrade : MonoBehaviour
{
	public ButtonIn3D buyButton;
	public TextMesh nameIndicator;
	public TextMesh descriptionIndicator;
	public TextMesh costIndicator;
	public GameObject currencyIcon;
	public GameObject icon;

	public double cost;
	public string description = string.Empty;
	public int target;
	public int modifier;
	public int indexWithinType;

	public bool isPurchased { get; private set; }

	void Start()
	{
		if (nameIndicator) {
			nameIndicator.text = name;
		}
		if (descriptionIndicator) {
			descriptionIndicator.text = description;
		}
		Init();
	}

	public void SetPurchased()
	{
		isPurchased = true;
	}

	/// <summary>
	/// Only the purchase flag is cleared, as with BusinessManager.
	/// </summary>
	public void Clear()
	{
		isPurchased = false;
	}

	public virtual void Init() {}

	public virtual void Load(string data) {}
}
