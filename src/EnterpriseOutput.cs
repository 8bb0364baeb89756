/*
 * Drives one panel for the enterprise at enterpriseIndex in CapGameManager.instance.enterprises.
 * Taps and holds on its 3D buttons become Buy, DoFill and DoTurboFill calls, and the panel then
 * refreshes its labels, tints, visibility and fill bar. Start has to run first, because it caches
 * child components by name and loads the turbo bar material that later steps use. Update handles
 * input and then calls UpdateInterface, whose main block runs at most every 0.1 s and whose early
 * returns skip SetFillBar for that frame. The static selectedOutput, autoHide and cashDisplayMode
 * are shared by every panel, so a selection or mode change on one panel alters how all of them
 * draw.
 */
using UnityEngine;

public class EnterpriseOutput : MonoBehaviour {
	public int enterpriseIndex;
	public bool fillUsingIconClick = true;
	public bool turboFillOnHold = true;
	/// <summary>
	/// Picks between the competitor rules and the affordability and flashing rules in
	/// UpdateInterface, and relaxes the quantity check on buy taps when false.
	/// </summary>
	private bool usingCompetitors = true;
	
	private GameObject background;
	private ButtonIn3D iconButton;
	private ButtonIn3D buyButton;
	private ButtonIn3D bigBuyButton;
	private TextMesh costIndicator;
	private TextMesh costNameIndicator;
	private TextMesh quantityIndicator;
	private TextMesh countdownIndicator;
	private TextMesh moneyPerFillIndicator;
	private TextMesh moneyPerFillNameIndicator;
	private EnergyBar fillBar;

	public bool expandOnClick;
	public bool hideWhenNotSelected;
	public bool pinToBuilding;
	public bool flashOnCanAfford;
	public bool fillUsingFillBarClick;
	public bool useSeperateMoneyPerFillName;

	/// <summary>
	/// Reads the manager's list on every access, so enterpriseIndex must stay a valid index or
	/// every frame throws.
	/// </summary>
	private CapEnterprise targetEnterprise {
		get {
			return CapGameManager.instance.enterprises[enterpriseIndex];
		}
	}
	/// <summary>
	/// The one panel drawn expanded when expandOnClick is set; buy taps, fill holds, big-buy hover
	/// or tap, and SetSelected can change it.
	/// </summary>
	public static EnterpriseOutput selectedOutput {
		get;
		private set;
	}
	

	// Use this for initialization
	private void Start () {
		// cache various transforms for better performance
		iconButton = CapUtility.FindComponentInTransform<ButtonIn3D>(transform, "IconButton");
		// Kept so UpdateInterface can reset the icon each refresh and enlarge it 1.5x when
		// selected without the scale compounding.
		iconStartScale = iconButton.transform.localScale;
		
		// Background is optional; HideControls checks it before use.
		if (transform.FindChild("Background")) {
			background = transform.FindChild("Background").gameObject;
		}
		
		buyButton = CapUtility.FindComponentInTransform<ButtonIn3D>(transform, "BuyButton");
		bigBuyButton = CapUtility.FindComponentInTransform<ButtonIn3D>(transform, "BigBuyButton");
		costIndicator = CapUtility.FindComponentInTransform<TextMesh>(transform, "CostIndicator");
		costNameIndicator = CapUtility.FindComponentInTransform<TextMesh>(transform, "CostNameIndicator");
		quantityIndicator = CapUtility.FindComponentInTransform<TextMesh>(transform, "QuantityIndicator");
		countdownIndicator = CapUtility.FindComponentInTransform<TextMesh>(transform, "CountdownIndicator");
		moneyPerFillIndicator = CapUtility.FindComponentInTransform<TextMesh>(transform, "MoneyPerFillIndicator");
  		moneyPerFillNameIndicator = CapUtility.FindComponentInTransform<TextMesh>(transform, "MoneyPerFillNameIndicator");
		fillBar = CapUtility.FindComponentInTransform<EnergyBar>(transform, "FillBar");
		// Renderer.material hands back this renderer's own instance; SetFillBar swaps back to it
		// after turbo filling ends.
		originalBarMat = fillBar.GetComponent<Renderer>().material;
		// Static, so the material is loaded from Resources once and shared by every panel.
		if (turboBarMat == null) {
			turboBarMat = Resources.Load("TurboBar") as Material;
		}
		// PlayerPrefs.GetInt returns 0 for a missing key, so a fresh save starts in Both mode.
		cashDisplayMode = (CashDisplayMode) PlayerPrefs.GetInt(CapGameManager.instance.saveKeyName + "cashDisplayMode");
	}

	private Vector3 iconStartScale;
	private Material originalBarMat;
	private static Material turboBarMat = null;
	
	public static CashDisplayMode cashDisplayMode {
		get;
		private set;
	}

	private float lastUpdateTime;

	// Update is called once per frame
	private void Update() {
		// respond to player clicking the buy button
		if ( (buyButton && buyButton.IsTapped()) || (bigBuyButton && bigBuyButton.IsTapped()) ) {
			// With competitors on, a buy tap does nothing until at least one unit is owned.
			if (targetEnterprise.quantity >= 1 || !usingCompetitors) {   // we respond to click on buy if we atleast have one
				// Buy is called once per unit, not once per batch: with 7 owned and 10 per click,
				// nextBuyAmountLeveled is 3, so three calls bring the count to 10.
				for (var i = nextBuyAmountLeveled; i > 0; i--) {
		  			targetEnterprise.Buy(true);
					
					selectedOutput = this;
				}
			}
		}
		
		// DoFill runs every frame the bar is held, and the bar must carry a ButtonIn3D when this
		// option is on.
		if (fillUsingFillBarClick && fillBar && fillBar.GetComponent<ButtonIn3D>().IsHeld()) {
			
			selectedOutput = this;
			
			targetEnterprise.DoFill();
			
			// note that we're already filling if overflowclicks is true... 
			if (turboFillOnHold) {
				targetEnterprise.DoTurboFill();
			}
		}
		
		if (fillUsingIconClick && iconButton && iconButton.IsHeld()) {
			
			// Holding the icon fills even when nothing is owned, but it selects the panel only
			// when it can expand and a unit is owned.
			if (expandOnClick && targetEnterprise.quantity > 0) {
				selectedOutput = this;  // only open expanded overlay if iconbutton is tapped - players may unintentionally tap other enterpries if they keep finger down!
			}
			
			targetEnterprise.DoFill();
			
			// note that we're already filling if overflowclicks is true... 
			if (turboFillOnHold) {
				targetEnterprise.DoTurboFill();
			}
		}

		// set labels and such
		UpdateInterface();

		if (pinToBuilding) {
			var targetBuilding = CapGameManager.GetActiveBuildingAtSite(this.enterpriseIndex);
			if (targetBuilding) {
				// Projects a point 3 units above the building from the main camera into the UI
				// camera, then pins z to 10 so the panel keeps its UI depth.
				var screenPos = AltaNix.Utilities.TranslatePointBetweenCameras(targetBuilding.transform.position + new Vector3(0f, 3f, 0f), ViewManager.instance.mainCamera, ViewManager.instance.uiCamera);
				screenPos.z = 10f;
				this.transform.position = screenPos;
			}
		}
	}
	/// <summary>
	/// When on, unselected panels with hideWhenNotSelected hide everything, including the icon.
	/// </summary>
	public static bool autoHide {
		get;
		private set;
	}
	public static void ToggleAutoHide() {
		autoHide = !autoHide;
	}
	/// <summary>
	/// Null clears the selection. Otherwise every panel is scanned: if none matches, the selection
	/// stays as it was, and if several match, the last one found wins.
	/// </summary>
	public static void SetSelected(CapEnterprise targetEnterprise) {
		if (targetEnterprise == null) {
			selectedOutput = null;
		} else {
			var outputs = FindObjectsOfType<EnterpriseOutput>();
			foreach (var output in outputs) {
				if (output.enterpriseIndex == targetEnterprise.index) {
					selectedOutput = output;
				}
			}
		}
	}
	void OutputCashPerSecond() {
		if (useSeperateMoneyPerFillName) {
			string money;
			string name;
			CapUtility.NumberToNamedStrings(targetEnterprise.moneyPerSecond, out money, out name, true);
			// The unit name gets the suffix, so a split label reads as the number followed by,
			// say, "M/sec".
			name += "/sec";
			AltaNix.Utilities.UpdateTextMeshOptimized(moneyPerFillIndicator, CapGameManager.instance.currencySymbol + money);
			AltaNix.Utilities.UpdateTextMeshOptimized(moneyPerFillNameIndicator, name);
		} else {
			AltaNix.Utilities.UpdateTextMeshOptimized(moneyPerFillIndicator, CapGameManager.instance.currencySymbol + CapUtility.NumberToNamedString(targetEnterprise.moneyPerSecond, false) + "/sec" );
		}
	}
	void OutputCashPerFill() {
		if (useSeperateMoneyPerFillName) {
			string money;
			string name;
			CapUtility.NumberToNamedStrings(targetEnterprise.moneyPerFill, out money, out name, true);
			AltaNix.Utilities.UpdateTextMeshOptimized(moneyPerFillIndicator, CapGameManager.instance.currencySymbol + money);
			AltaNix.Utilities.UpdateTextMeshOptimized(moneyPerFillNameIndicator, name);
		} else {
			AltaNix.Utilities.UpdateTextMeshOptimized(moneyPerFillIndicator, CapGameManager.instance.currencySymbol + CapUtility.NumberToNamedString(targetEnterprise.moneyPerFill, false) + "/fill");
		}
	}

	/// <summary>
	/// Leaves the icon and big buy button to the caller; costNameIndicator is only blanked, not
	/// deactivated, so its text is cleared here.
	/// </summary>
	void HideControls() {
		if (background) {
			background.gameObject.SetActive(false);
		}
		quantityIndicator.gameObject.SetActive(false);
		countdownIndicator.gameObject.SetActive(false);
		moneyPerFillIndicator.gameObject.SetActive(false);
		if (moneyPerFillNameIndicator) {
			moneyPerFillNameIndicator.gameObject.SetActive(false);
		}
		fillBar.gameObject.SetActive(false);
		buyButton.gameObject.SetActive(false);
		costIndicator.gameObject.SetActive(false);
		costIndicator.text = string.Empty;
		costNameIndicator.text = string.Empty;
	}
	
	/// <summary>
	/// Rounds the purchase up to the next multiple of buyAmountPerClick: with 23 owned and 10 per
	/// click, remainder 3 gives 7 and lands on 30; at exactly 30 the remainder is 0, so a full 10
	/// is bought.
	/// </summary>
	int nextBuyAmountLeveled {
		get {
			// how many the user would need to buy right now to be on the level exactly divisible by the buypercent		
			if (CapGameManager.buyAmountPerClick == 1) {
				return 1;
			} else {
				var remainder = targetEnterprise.quantity % CapGameManager.buyAmountPerClick;
				var countTillDivisible = CapGameManager.buyAmountPerClick - remainder;
				return countTillDivisible;
			}
		}
	}

	void UpdateInterface() {
		
		// don't update graphics as often (workaround for performance hit)
		if (Time.realtimeSinceStartup > lastUpdateTime + 0.1f) {
			lastUpdateTime = Time.realtimeSinceStartup;
			
			UpdateCountdownTimer(targetEnterprise.fillRate, targetEnterprise.fillAmount, countdownIndicator);
			
			// not sure if we can setup iconmaterial anywhere better... but this in update appears to work alright - there is a tiny bit of lag on first update sometimes however.
			if (targetEnterprise.iconMaterial && !hasSetIcon) {
				hasSetIcon = true;	// optimization to only set the icon material at start of game
				iconButton.GetComponent<Renderer>().material = targetEnterprise.iconMaterial;
			}

			string cost;
			string costName;
			// Prices the same leveled batch a buy tap would purchase, then splits it into a number
			// and a magnitude name for the two labels.
			double amountCost = targetEnterprise.GetCostForAmount(nextBuyAmountLeveled);
			CapUtility.NumberToNamedStrings(amountCost, out cost, out costName, true);
			AltaNix.Utilities.UpdateTextMeshOptimized(costIndicator, CapGameManager.instance.currencySymbol + cost);
			AltaNix.Utilities.UpdateTextMeshOptimized(costNameIndicator, costName);
			AltaNix.Utilities.UpdateTextMeshOptimized(quantityIndicator, targetEnterprise.quantity.ToString());
			
			// Alternates every 3 s of game time: Time.time 0–2.99 gives 0 (per second), 3–5.99
			// gives 1 (per fill).
			bool doOutputCashPerSecond = ((int)(Time.time / 3f)) % 2 == 0;
			if (cashDisplayMode == CashDisplayMode.Both) {
				// Parsed as (autofill && alternating) || solid, so a solid fill rate always shows
				// per second and an autofilling one flips every 3 s.
				if (targetEnterprise.autofill  && doOutputCashPerSecond || targetEnterprise.isFillRateSolid) {
					OutputCashPerSecond();
				} else {
					OutputCashPerFill();
				}
			} else if (cashDisplayMode == CashDisplayMode.CashPerFill) {
				if (targetEnterprise.autofill && targetEnterprise.isFillRateSolid) {
					OutputCashPerSecond();
				} else {
					OutputCashPerFill();
				}
			} else if (cashDisplayMode == CashDisplayMode.CashPerSecond) {
				if (targetEnterprise.autofill) {
					OutputCashPerSecond();
				} else {
					OutputCashPerFill();
				}
			}

			// level based controlling of buy buttons
			Color npcColor = iconButton.transform.GetChild(0).GetComponent<Renderer>().material.GetColor("_TintColor");
			Color buyColor = buyButton.GetComponent<Renderer>().material.GetColor("_TintColor");
			Color newNpcColor = npcColor;
			Color newBuyColor = buyColor;
			
			// Tints by affordability against the single-unit cost and turns the Flash components
			// on both buy buttons on or off to match.
			if (!usingCompetitors) {
				// old code 
				if (targetEnterprise.cost <= CapGameManager.money) {
					// we can buy!
					if (expandOnClick && targetEnterprise.quantity > 0) {
						newNpcColor = new Color(0.7f, 0.5f, 0.3f, 1f);
					}
					if (flashOnCanAfford) {
						var flasher = buyButton.GetComponent<Flash>();
						if (!flasher.enabled) {
							flasher.enabled = true;
						}
						flasher = bigBuyButton.GetComponent<Flash>();
						if (!flasher.enabled) {
							flasher.enabled = true;
						}
						
						newBuyColor = new Color(0.5f, 0.5f, 0.5f, 1f);
					} else {
						newBuyColor = new Color(0.6f, 0.5f, 0.3f, 1f);
					}
				} else {
					// can't afford
					if (expandOnClick && targetEnterprise.quantity > 0) {
						newNpcColor = new Color(0.5f, 0.5f, 0.5f, 1f);
					}
					newBuyColor = new Color(0.3f, 0.3f, 0.3f, 0.25f);
					if (flashOnCanAfford) {
						var flasher = buyButton.GetComponent<Flash>();
						if (flasher.enabled) {
							flasher.enabled = false;
						}
						flasher = bigBuyButton.GetComponent<Flash>();
						if (flasher.enabled) {
							flasher.enabled = false;
						}
					}
				}
			}

			// The big buy button is always hidden in competitor mode, and hideOutput leaves the
			// tints as they were.
			if (usingCompetitors) {
				bigBuyButton.gameObject.SetActive(false);
				// new competitors code
				if (!targetEnterprise.hideOutput) {
					if (targetEnterprise.cost <= CapGameManager.money) {
						// we can buy!
						if (expandOnClick && targetEnterprise.quantity > 0) {
							newNpcColor = new Color(0.7f, 0.5f, 0.3f, 1f);
						}
						newBuyColor = new Color(0.6f, 0.5f, 0.3f, 1f);
					} else {
						// can't afford
						if (expandOnClick && targetEnterprise.quantity > 0) {
							newNpcColor = new Color(0.5f, 0.5f, 0.5f, 1f);
						}
						newBuyColor = new Color(0.3f, 0.3f, 0.3f, 0.25f);
					}
				}
			}

			if (newNpcColor != npcColor) {
				iconButton.transform.GetChild(0).GetComponent<Renderer>().material.SetColor("_TintColor", newNpcColor);
			}
			if (newBuyColor != buyColor) {
				buyButton.GetComponent<Renderer>().material.SetColor("_TintColor", newBuyColor);
				bigBuyButton.GetComponent<Renderer>().material.SetColor("_TintColor", newBuyColor);
			}

			// expanding controls
			if (expandOnClick) {
				// Hovering or tapping the big buy button selects the panel only once a unit is
				// owned.
				if (bigBuyButton.IsMouseOver() || bigBuyButton.IsTapped()) {
					if (targetEnterprise.quantity > 0) {
						selectedOutput = this;
					}
				}
				iconButton.transform.localScale = iconStartScale;
				var pos = iconButton.transform.localPosition;
	
				iconButton.transform.localPosition = pos;
	
				// Only the selected panel shows cost, buy and fill controls, with its icon 1.5x
				// larger; the other panels keep their icon at the start scale.
				if (selectedOutput == this) {
					costIndicator.gameObject.SetActive(true);
					costNameIndicator.gameObject.SetActive(true);
					buyButton.gameObject.SetActive(true);
					fillBar.gameObject.SetActive(true);
					iconButton.transform.localScale = iconStartScale * 1.5f;
				} else {
					costIndicator.gameObject.SetActive(false);
					costNameIndicator.gameObject.SetActive(false);
					buyButton.gameObject.SetActive(false);
					fillBar.gameObject.SetActive(false);
				}
			} else {
				costIndicator.gameObject.SetActive(true);
				costNameIndicator.gameObject.SetActive(true);
				buyButton.gameObject.SetActive(true);
				fillBar.gameObject.SetActive(true);
			}
	
			// With nothing owned or output hidden, the icon and big buy button are shown only
			// outside competitor mode and when the unit is affordable. The remaining controls are
			// hidden and the method returns, so SetFillBar is skipped this frame.
			if (targetEnterprise.quantity == 0 || targetEnterprise.hideOutput) {
				// allow player to unlock steroid with big button
				if (usingCompetitors || targetEnterprise.cost > CapGameManager.money) {
					iconButton.gameObject.SetActive(false);
					bigBuyButton.gameObject.SetActive(false);
				} else {
					iconButton.gameObject.SetActive(true);
					bigBuyButton.gameObject.SetActive(true);
				}
				HideControls();
				return;
			}
	
			bigBuyButton.gameObject.SetActive(false);
			
			quantityIndicator.gameObject.SetActive(true);
			moneyPerFillIndicator.gameObject.SetActive(true);
			if (moneyPerFillNameIndicator) {
				moneyPerFillNameIndicator.gameObject.SetActive(true);
			}
			fillBar.gameObject.SetActive(true);
	
			// Here the panel owns units but is hidden as unselected, so even its icon goes away.
			if (selectedOutput != this && hideWhenNotSelected && autoHide) {
				HideControls();
				iconButton.gameObject.SetActive(false);
				return;
			}
			
			iconButton.gameObject.SetActive(true);
	
			// what if the player has just switched modes? do we hide it now?
			if (countdownIndicator.text == string.Empty || targetEnterprise.fillRate < 1) {
				countdownIndicator.gameObject.SetActive(false);
			} else {
				countdownIndicator.gameObject.SetActive(true);
			}
		}
		SetFillBar();
	}
	
	/// <summary>
	/// Blank when fillAmount is 0; otherwise the time left is fillRate*(1-fillAmount)+0.9,
	/// truncated. For example, fillRate 60 and fillAmount 0.5 give 30.9, which becomes 30 and shows
	/// "00:30"; the +0.9 keeps a partial second such as 0.2 s showing as 1.
	/// </summary>
	static public void UpdateCountdownTimer(double fillRate, double fillAmount, TextMesh countdownIndicator) {
		if (fillAmount == 0) {
			AltaNix.Utilities.UpdateTextMeshOptimized(countdownIndicator, string.Empty);
			return;
		}
		double timeRemaining = fillRate - (fillAmount * fillRate) + .9d;
		UpdateRemainingTimeText((int)timeRemaining, countdownIndicator);
	}
	/// <summary>
	/// Zero gives an empty string. 3725 gives hours 1, minutes 2, seconds 5 and reads "1:02:05";
	/// the hour part appears only from 3600 up, so 125 reads "02:05".
	/// </summary>
	static public void UpdateRemainingTimeText(int timeRemaining, TextMesh textMesh) {
		if (timeRemaining == 0) {
			AltaNix.Utilities.UpdateTextMeshOptimized(textMesh, string.Empty);
			return;
		}
		int seconds = timeRemaining % 60;
		int minutes = (timeRemaining / 60) % 60;
		int hours = timeRemaining / 3600;
		string time = string.Empty;
		if (hours > 0) {
			time += hours.ToString("0:");
		}
		time += minutes.ToString("00:");
		time += seconds.ToString("00");
		AltaNix.Utilities.UpdateTextMeshOptimized(textMesh, time);
	}
	
	void SetFillBar() {
		if (!fillBar) {
			Debug.LogError("No bar assigned to " + name);
			return;
		}
		
		// With nothing owned the bar is set to empty without a texture coordinate update.
		if (targetEnterprise.quantity == 0) {
			fillBar.percentageToDraw = 0;
		} else {
			if (targetEnterprise.isTurboFilling) {
				// set material to a turboMaterial
				if (fillBar.GetComponent<Renderer>().material.name.Replace(" (Instance)", string.Empty) != turboBarMat.name) {
					fillBar.GetComponent<Renderer>().material = turboBarMat;
					fillBar.UpdateTextureCoords();
				}
			} else {
				// reset when no longer turbofilling
				if (fillBar.GetComponent<Renderer>().material.name.Replace(" (Instance)", string.Empty) != originalBarMat.name) {
					fillBar.GetComponent<Renderer>().material = originalBarMat;
					fillBar.UpdateTextureCoords();
				}
			}
			if (targetEnterprise.isFillRateSolid) {
				// fillrates lower than 1/sec never fill - so they appear solid in our output
				if (targetEnterprise.isFilling || targetEnterprise.autofill) {
					// fill bar is always full while select enterprise bar is filling.
					if (!fillBar.gameObject.GetComponent<Flash>().enabled) {
						fillBar.gameObject.GetComponent<Flash>().enabled = true;
					}
					fillBar.percentageToDraw = 1 ; // we fill to max when the bar is actually filling!
				} else {
					fillBar.gameObject.GetComponent<Flash>().enabled = false;
					// don't fill or fill an empty bar when not filling
					fillBar.percentageToDraw = (float)targetEnterprise.fillAmount;
				}
			} else {
				// not a 'solid fillrate' - just fill normally
				fillBar.percentageToDraw = (float)targetEnterprise.fillAmount;
			}
			fillBar.UpdateTextureCoords();
		}
	}
	
	/// <summary>
	/// Cycles Both, CashPerSecond, CashPerFill and back to Both, then saves the result under the
	/// key Start reads.
	/// </summary>
	public static void ToggleCashDisplayMode() {
		cashDisplayMode = (CashDisplayMode) ((int)cashDisplayMode + 1);
		if ((int)cashDisplayMode >= System.Enum.GetNames(typeof(CashDisplayMode)).Length ) {
			cashDisplayMode = CashDisplayMode.Both;
		}
		PlayerPrefs.SetInt(CapGameManager.instance.saveKeyName + "cashDisplayMode", (int)cashDisplayMode);
	}
	
	public enum CashDisplayMode {
		Both,
		CashPerSecond,
		CashPerFill
	}
	
	/// <summary>
	/// Per panel, so each panel sets its own icon material once.
	/// </summary>
	bool hasSetIcon;
}
