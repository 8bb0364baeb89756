using UnityEngine;

/// <summary>
/// The store tab of the upgrades overlay. Its PurchaseItems sell forward days and the profit and
/// training multipliers; each completed purchase (through Kongregate on the web, else Unibiller)
/// is counted here for the rest of the session, as BattleManager counts its upgrades.
/// </summary>
public class Store : MonoBehaviour
{
	public PurchaseItem forwardDayItem;
	public PurchaseItem profitMultiplierItem;
	public PurchaseItem trainingMultiplierItem;

	public static GameObject activeGameObject { get; private set; }

	static int forwardDaysPurchased;
	static int profitMultipliersPurchased;
	static int trainingMultipliersPurchased;

	/// <summary>
	/// Saved with the game, in the store line.
	/// </summary>
	public static int forwardDaysUsed { get; set; }
	public static int fowardDayUsesAvailable { get { return forwardDaysPurchased - forwardDaysUsed; } }

	/// <summary>
	/// Each profit multiplier bought doubles all profits.
	/// </summary>
	public static double storePurchaseGlobalMultiplier { get { return System.Math.Pow(2, profitMultipliersPurchased); } }

	/// <summary>
	/// Units added per finished training; each training multiplier bought adds one.
	/// </summary>
	public static int storeTrainingGlobalMultiplier { get { return 1 + trainingMultipliersPurchased; } }

	public static void UseForwardDay()
	{
		forwardDaysUsed++;
	}

	void Awake()
	{
		activeGameObject = gameObject;
	}

	static bool isKongregateStore {
		get { return Application.isWebPlayer || Application.platform == RuntimePlatform.WebGLPlayer || (Kongregate.instance != null && Kongregate.instance.spoofMode); }
	}

	public void Init()
	{
		if (isKongregateStore) {
			Kongregate.instance.PurchasedEvent += OnKongPurchase;
		} else {
			Unibiller.onPurchaseCompleteEvent += OnUnibillPurchased;
		}
	}

	void OnDestroy()
	{
		if (isKongregateStore) {
			Kongregate.instance.PurchasedEvent -= OnKongPurchase;
		} else {
			Unibiller.onPurchaseCompleteEvent -= OnUnibillPurchased;
		}
	}

	void OnUnibillPurchased(Unibill.PurchaseEvent e)
	{
		CountPurchase(e.PurchasedItem.Id);
	}

	void OnKongPurchase(object sender, string item)
	{
		CountPurchase(item);
	}

	void CountPurchase(string item)
	{
		if (forwardDayItem && item == forwardDayItem.iapId) {
			forwardDaysPurchased++;
		} else if (profitMultiplierItem && item == profitMultiplierItem.iapId) {
			profitMultipliersPurchased++;
		} else if (trainingMultiplierItem && item == trainingMultiplierItem.iapId) {
			trainingMultipliersPurchased++;
		}
	}
}
