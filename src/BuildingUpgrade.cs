using UnityEngine;

public class BuildingUpgrade : PurchaseableUpgrade
{
    /// <summary>
    /// Kept only in memory, never written to PlayerPrefs, so it starts at zero each run while the
    /// used count persists per user.
    /// </summary>
    private static int buildingIapUpgradesPurchased;  // Number of IAP upgrades that have been bought.
    private const string buildingIapUpgradesUsedKey = "BuildingIapUpgradesUsed";


    /// <summary>
    /// Stored in PlayerPrefs under a key made per user, so each user keeps a separate count of
    /// applied IAP upgrades.
    /// </summary>
    public static int buildingIapUpgradesUsed
    {
        get
        {
            return PlayerPrefs.GetInt(CapGameManager.instance.GetKeyWithUserId(buildingIapUpgradesUsedKey));
        }

        set
        {
            PlayerPrefs.SetInt(CapGameManager.instance.GetKeyWithUserId(buildingIapUpgradesUsedKey), value);
        }
    }

    // Number of IAP upgrades currently left to use.
    public static int buildingIapUpgradeUsesAvailable
    {
        get
        {
            // Can be negative when the persisted used count exceeds the in-memory purchased count.
            return buildingIapUpgradesPurchased - buildingIapUpgradesUsed;
        }
    }


    protected override int iapUpgradeUsesAvailable
    {
        get { return buildingIapUpgradeUsesAvailable; }
    }

	//-------------------------------------------------------------------------
    public override void Init()
	{
        buyButton.gameObject.SetActive(false);
        costIndicator.text = CapGameManager.instance.currencySymbol + CapUtility.NumberToNamedString(cost, false);

        if (currencyIcon)
        {
            currencyIcon.transform.position = costIndicator.transform.position;
            currencyIcon.transform.position -= new Vector3(costIndicator.GetComponent<Renderer>().bounds.extents.x, 0.0f, 0.0f);
        }

        // Kongregate spoof mode test.
        if (Kongregate.instance.spoofMode && (buildingIapUpgradesPurchased < buildingIapUpgradesUsed))
        {
            buildingIapUpgradesPurchased = buildingIapUpgradesUsed;
        }
    }

    /// <summary>
    /// Returns true if the auto deposit upgrade has been purchased for the specified soldier.
    /// Soldier index 0 = drone
    /// Soldier index 1 = scout
    /// Soldier index 2 = chaos (armored)
    /// </summary>
    public static bool IsAutoDeployPurchased(int soldierIndex)
    {
        // Returns the first matching upgrade; a missing one logs an error and counts as not
        // purchased.
        foreach (PurchaseableUpgrade upgrade in upgradeList)
        {
            if (upgrade.type == Type.BuildingUnlockAutoDeploy && upgrade.target == soldierIndex)
            {
                return upgrade.isPurchased;
            }
        }

        Debug.LogError("Auto deploy upgrade for type not found: " + soldierIndex);
        return false;
    }


    public override void ActivateSelectedIapUpgrade()
    {
        // Counted before applying the upgrade so the saved use matches the purchase being
        // consumed.
        buildingIapUpgradesUsed++;

        // Buy the actual upgrade...
        selectedIapUpgrade.Buy(false);

        // Save since we incremented a save variable.
        CapGameManager.ScheduleSave();

        ViewManager.ShowAchievementOverlay(
            purchaseOverlay.name,
            selectedIapUpgrade.name + "\nPurchase successful!",
            selectedIapUpgrade.icon.GetComponent<Renderer>().material.mainTexture,
            0.0f);
        
        selectedIapUpgrade = null;
    }

    /// <summary>
    /// Adds a single IAP building upgrade to the store's internal record.
    /// If no upgrade is currently in progress (from the store) then the upgrade is applied immediately.
    /// </summary>
    public static void AddIapUpgrade()
    {
        buildingIapUpgradesPurchased++;

        if (buildingIapUpgradeUsesAvailable > 0)
        {
            // With nothing selected the purchase stays banked and can be used later.
            if (selectedIapUpgrade == null) return;

            selectedIapUpgrade.ActivateSelectedIapUpgrade();

            CapGameManager.instance.HideOverlay();
        }
    }

    public static void ClearSavedIapUses()
    {
        buildingIapUpgradesUsed = 0;
    }
}
