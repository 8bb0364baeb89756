/*
 * Renders one soldier's training panel and handles its input, querying BattleManager for all state
 * by soldier index. UpdateUI is the entry point: it hides the auto-train and auto-deploy widgets,
 * then for an unlocked soldier calls UpdateStats to fill the texts and decide auto-deploy button
 * visibility. It then shows training progress and polls the panel's buttons to adjust settings or
 * to start or turbo training. It also swaps the training bar between its own material and a shared
 * turbo material while turbo training runs.
 */
using UnityEngine;
using AltaNix;

public class SoldierStatsUI : MonoBehaviour {

	/// <summary>
	/// Loaded once from Resources on first use and shared by every panel.
	/// </summary>
	static Material turboBarMat = null;

	public ButtonIn3D trainButton;
	public TextMesh displayName;
	public TextMesh description;
	public TextMesh cost;
	public TextMesh costName;
	public TextMesh attackDamage;
	public TextMesh attacksPerSecond;
	public TextMesh buildingDamageMultiplier;
	public TextMesh healthPoints;
	public EnergyBar trainingEnergyBar;
	public TextMesh trainingTimeRemaining;
	public TextMesh lockedText;
	public GameObject coinIcon;
	public GameObject icon;
	public ButtonIn3D autoTrainPlusButton;
	public ButtonIn3D autoTrainMinusButton;
	public TextMesh autoTrainAmount;
	public TextMesh autoTrainLabel;
	public ButtonIn3D autoDeployPlusButton;
	public ButtonIn3D autoDeployMinusButton;
	public TextMesh autoDeployAmount;
	public TextMesh autoDeployLabel;
	/// <summary>
	/// The bar's material from before the turbo swap, kept so it can be put back when turbo
	/// training ends.
	/// </summary>
	Material originalBarMat;

	/// <summary>
	/// Turns the auto-deploy buttons on first and then off again in the cases that do not allow
	/// them, so their final state is decided here rather than by UpdateUI.
	/// </summary>
	public void UpdateStats(Soldier soldier, int soldierIndex)
	{

		autoDeployPlusButton.gameObject.SetActive(true);
		autoDeployMinusButton.gameObject.SetActive(true);

		displayName.text = soldier.displayName;
		description.text = Utilities.WrapText(soldier.description,33);
		string num, name;
		CapUtility.NumberToNamedStrings(BattleManager.instance.GetSoldierCost(soldierIndex), out num, out name, true);

		cost.text = CapGameManager.instance.currencySymbol + num;
		costName.text = name;
		
		attackDamage.text = "Attack damage: " + CapUtility.NumberToNamedString(soldier.damagePerAttack);
		// Converts seconds per attack into a rate, so 0.5 seconds gives 2 attacks per second.
		attacksPerSecond.text = "Attacks per second: " + CapUtility.NumberToNamedString((1.0 / soldier.secondsPerAttack));
		buildingDamageMultiplier.text = "Building damage: X" + soldier.buildingDamageMultiplier;
		healthPoints.text = "Health points: " + soldier.maxHealthPoints;

        const string autoTrainingNumPlaceholder = "Build barracks\nto auto train!";


        int autoTrainingNum = BattleManager.instance.GetSoldierAutoTrainingSetting(soldierIndex);

        // A setting of zero or less shows the barracks hint instead of a number and also hides
        // every auto-deploy control below.
        if (autoTrainingNum <= 0)
        {
            this.autoTrainAmount.text = string.Empty;
            this.autoTrainLabel.text = autoTrainingNumPlaceholder;
        }
        else
        {
            this.autoTrainAmount.text = autoTrainingNum.ToString();
            this.autoTrainLabel.text = "Auto\nTrain";

        }

        if (autoTrainingNum <= 0)
        {
            this.autoDeployAmount.text = string.Empty;
            this.autoDeployLabel.text = string.Empty;

            this.autoDeployPlusButton.gameObject.SetActive(false);
            this.autoDeployMinusButton.gameObject.SetActive(false);
        }
        else 
        {

            // Auto-deploy settings are shown and adjustable only once that upgrade is bought for
            // this soldier type.
            if (BuildingUpgrade.IsAutoDeployPurchased(soldierIndex))
            {
                this.autoDeployAmount.text = (string.Empty + BattleManager.instance.GetSoldierAutoDeploySetting(soldierIndex));
                this.autoDeployLabel.text = "Auto\nDeploy";
            }
            else 
            {
                this.autoDeployAmount.text = string.Empty; 
                this.autoDeployLabel.text = "Upgrade\nto Auto\nDeploy";

                this.autoDeployPlusButton.gameObject.SetActive(false);
                this.autoDeployMinusButton.gameObject.SetActive(false);
                
            }
        }



		lockedText.gameObject.SetActive(false);
    }

	public void UpdateUI(int soldierIndex) {

		if (turboBarMat == null) {
			turboBarMat = Resources.Load("TurboBar") as Material;
		}

		 


        // The Soldier component is taken from the icon's sixth child, so the icon hierarchy must
        // keep it at that position.
        Soldier soldier = icon.transform.GetChild(5).GetComponent<Soldier>();
        this.autoTrainMinusButton.gameObject.SetActive(false);
        this.autoTrainLabel.gameObject.SetActive(false);
        this.autoTrainPlusButton.gameObject.SetActive(false);
        this.autoTrainAmount.gameObject.SetActive(false);

        this.autoDeployMinusButton.gameObject.SetActive(false);
        this.autoDeployPlusButton.gameObject.SetActive(false);
        this.autoDeployLabel.gameObject.SetActive(false);
        this.autoDeployAmount.gameObject.SetActive(false);


        if (BattleManager.instance.IsSoldierUnlocked(soldierIndex)) {

            // Must run after the hide block above, since it re-enables the auto-deploy buttons it
            // allows.
            UpdateStats(soldier, soldierIndex);

            this.autoTrainLabel.gameObject.SetActive(true);
            this.autoDeployLabel.gameObject.SetActive(true);

            int autoTrainingNum = BattleManager.instance.GetSoldierAutoTrainingSetting(soldierIndex);

            if (autoTrainingNum > 0)
            {
                autoTrainPlusButton.gameObject.SetActive(true);
                autoTrainMinusButton.gameObject.SetActive(true);

                autoTrainAmount.gameObject.SetActive(true);

                autoDeployAmount.gameObject.SetActive(true);

                // Taps are polled here, so the settings change only on calls to UpdateUI.
                if (autoTrainPlusButton.IsTapped(false))
                {
                   BattleManager.instance.IncreaseSoldierAutoTrainingSetting(soldierIndex);
                }

                if (autoTrainMinusButton.IsTapped(false))
                {
                    BattleManager.instance.DecreaseAutoSoldierTrainingSetting(soldierIndex);
                }

                if (autoDeployPlusButton.IsTapped(false))
                {
                    BattleManager.instance.IncreaseSoldierAutoDeploySetting(soldierIndex);
                }

                if (autoDeployMinusButton.IsTapped(false))
                {
                    BattleManager.instance.DecreaseAutoSoldierDeploySetting(soldierIndex);
                }



            }


            lockedText.gameObject.SetActive(false);

            if (BattleManager.instance.IsTrainingSoldier(soldierIndex)) {

                trainingEnergyBar.gameObject.SetActive(true);
                trainingTimeRemaining.gameObject.SetActive(true);
    
                trainButton.gameObject.SetActive(false);

                trainingEnergyBar.percentageToDraw = (float)BattleManager.instance.GetSoldierTrainingPercentage(soldierIndex);
                trainingEnergyBar.UpdateTextureCoords();
                // The remaining time is truncated and then has one added, so 2.7 seconds shows as
                // 3 and anything under a second shows as 1.
                EnterpriseOutput.UpdateRemainingTimeText((int)BattleManager.instance.GetSoldierTrainingTimeRemaining(soldierIndex) + 1, trainingTimeRemaining);

            } 
            else {

                 
                trainingEnergyBar.percentageToDraw = 0;
                trainingEnergyBar.UpdateTextureCoords();
                
                trainingEnergyBar.gameObject.SetActive(false);
                trainingTimeRemaining.gameObject.SetActive(false); 

                trainButton.gameObject.SetActive(true);
            }

            // The tint marks whether the soldier is affordable: a warm opaque colour when it is, a
            // dim translucent grey when it is not.
            if (BattleManager.instance.CanAffordTrainSoldier(soldierIndex)) {
                trainButton.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.6f,0.5f,0.3f,1));
            }
            else {
                trainButton.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.3f,0.3f,0.3f,0.25f));
            }


            // A tap trains only when the soldier is affordable. Holding the bar instead starts
            // training when idle, or turbo-trains an affordable soldier already in training.
            if (trainButton.IsTapped(false) && BattleManager.instance.CanAffordTrainSoldier(soldierIndex))
            {
                trainingEnergyBar.GetComponent<EnergyBar>().percentageToDraw = 0;
                BattleManager.instance.TrainSoldier(soldierIndex);

            }
            else if (trainingEnergyBar.GetComponent<ButtonIn3D>().IsHeld(false,false))
            {
                if (!BattleManager.instance.IsTrainingSoldier(soldierIndex)) {

                    BattleManager.instance.TrainSoldier(soldierIndex);

                }
                else if (BattleManager.instance.CanAffordTrainSoldier(soldierIndex)) {
                    BattleManager.instance.TurboTrainSoldier(soldierIndex);
                }
            }



        } else {

            trainingEnergyBar.gameObject.SetActive(false);
            trainingTimeRemaining.gameObject.SetActive(false);
            trainButton.gameObject.SetActive(false);

            lockedText.gameObject.gameObject.SetActive(true);
        }

        if (BattleManager.instance.IsTurboTrainingSoldier(soldierIndex)) {
            // Unity appends " (Instance)" to a renderer's material name once the material is
            // instanced, so that suffix is stripped before comparing with the shared asset's name.
            string newMatName = trainingEnergyBar.GetComponent<Renderer>().material.name.Replace(" (Instance)",string.Empty);
            if (newMatName != turboBarMat.name) {
                // Saved only when switching to turbo, so a bar already showing the turbo material
                // does not overwrite the stored original.
                originalBarMat = trainingEnergyBar.GetComponent<Renderer>().material;
                trainingEnergyBar.GetComponent<Renderer>().material = turboBarMat;
                trainingEnergyBar.UpdateTextureCoords();
            }
        }
        else if (originalBarMat != null) {
            string newMatName = trainingEnergyBar.GetComponent<Renderer>().material.name.Replace(" (Instance)",string.Empty);
            if (newMatName != originalBarMat.name) {
                trainingEnergyBar.GetComponent<Renderer>().material = originalBarMat;

                trainingEnergyBar.UpdateTextureCoords();
            }
        }
    }
}
