/*
 * Soldier-specific purchasable upgrade that tracks in-app purchase upgrade credits. Purchases are
 * counted in a static field for the session, while uses are stored in PlayerPrefs under a key tied
 * to the user id. Available uses are purchases minus uses. ClearTrainedUnitsOfThisType withdraws
 * and removes trained units of the target type and refunds their training spend.
 */
using UnityEngine;
using AltaNix;
using Soomla.Store;

public class SoldierUpgrade : PurchaseableUpgrade {

    const string soldierIapUpgradesUsedKey = "SoldierIapUpgradesUsed";
   
	static int soldierIapUpgradesPurchased = 0;
	public static int soldierIapUpgradesUsed {

		get { return PlayerPrefs.GetInt(CapGameManager.instance.GetKeyWithUserId(soldierIapUpgradesUsedKey)); }
		set { PlayerPrefs.SetInt(CapGameManager.instance.GetKeyWithUserId(soldierIapUpgradesUsedKey), value); }
	}

	public static int soldierIapUpgradeUsesAvailable {
		get { return soldierIapUpgradesPurchased - soldierIapUpgradesUsed; }
	}

    protected override int iapUpgradeUsesAvailable
    {
        get { return soldierIapUpgradeUsesAvailable; }
    }
	

	public override void Init () {
				buyButton.gameObject.SetActive(false);
				onButton.gameObject.SetActive(false);
				offButton.gameObject.SetActive(false);
				
				
				costIndicator.text = CapGameManager.instance.currencySymbol + CapUtility.NumberToNamedString(cost);
        if (currencyIcon) {
					currencyIcon.transform.position = costIndicator.transform.position;
					// Shifts the icon left by half the rendered width of the cost text.
					currencyIcon.transform.position -= new Vector3(costIndicator.GetComponent<Renderer>().bounds.extents.x,0,0);
				}
			
			// In spoof mode, purchases are raised to match stored uses so available uses do not go
			// negative. For example, 3 used and 0 purchased becomes 3 purchased.
			if (Kongregate.instance.spoofMode && soldierIapUpgradesPurchased < soldierIapUpgradesUsed) {
				soldierIapUpgradesPurchased = soldierIapUpgradesUsed;
			}
    }



    protected override string turnOnOffConfirmText
    {
        get
        {
            string confirmDescip = 
                "Enabling or disabling "
                + Soldier.GetName(target)
                + " upgrades will eliminate the " +
                BattleManager.instance.playerQueues[target].totalAmount + " you have trained. However, you will be credited your training amount spent of " + CapUtility.NumberToNamedString(BattleManager.instance.GetSoldierQueueTrainingSpend(target),true) + ".";
            // Wrapped before the prompt is appended, so "Proceed?" stays on its own line after a
            // blank line.
            confirmDescip = Utilities.WrapText(confirmDescip, 50);
            confirmDescip += "\n\nProceed?";

            return confirmDescip;
        }
    }
	

    protected override void ClearTrainedUnitsOfThisType()
    {
       // Read before the queue is cleared, so the refund covers the units about to be removed.
       double recover = BattleManager.instance.GetSoldierQueueTrainingSpend(target);

       if ((int)BattleManager.instance.playerQueues[target].amountDeployed > 0)
       {
           BattleManager.instance.ImmediateWithdrawSoldiersOfType(target, true);
       }

       BattleManager.instance.playerQueues[target].ClearAllUnits();

       // refund
       CapGameManager.AddMoney(recover);

       


       CapGameManager.ScheduleSave();
    }

    public static void AddIapUpgrade() {
        soldierIapUpgradesPurchased++;

        // A new credit is spent at once on the upgrade the player selected, if any. With none
        // selected, the credit stays available.
        if (soldierIapUpgradeUsesAvailable > 0)
        {

            // let's automatically use the purchase
            if (PurchaseableUpgrade.selectedIapUpgrade == null)
                return;
            PurchaseableUpgrade.selectedIapUpgrade.ActivateSelectedIapUpgrade();

            // let's close everything..
            CapGameManager.instance.HideOverlay();
        }
    }

    public override void ActivateSelectedIapUpgrade()
    {
        soldierIapUpgradesUsed++;
        // Acts on the statically selected upgrade rather than this instance, then clears the
        // selection so a later credit is not applied to it again.
        PurchaseableUpgrade.selectedIapUpgrade.Buy(false);

        CapGameManager.ScheduleSave();

        ViewManager.ShowAchievementOverlay(purchaseOverlay.name , PurchaseableUpgrade.selectedIapUpgrade.name + "\nPurchase successful!", PurchaseableUpgrade.selectedIapUpgrade.icon.GetComponent<Renderer>().material.mainTexture, 0f);
		
		PurchaseableUpgrade.selectedIapUpgrade = null;
    }

    public static void ClearSavedIapUses()
    {
        soldierIapUpgradesUsed = 0;
    }
    
}
