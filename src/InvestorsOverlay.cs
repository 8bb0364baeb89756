/*
 * Shows the investor statistics and picks one status message in priority order that also decides
 * whether the reset button is visible. Tapping the button hides the overlay, runs the investor
 * reset and deactivates this object.
 */
using UnityEngine;

public class InvestorsOverlay : MonoBehaviour {
	public TextMesh careerInvestors;
	public TextMesh investorsSpent;
	public TextMesh activeInvestors;
	public TextMesh investorsBonus;
	public TextMesh investorsSinceReset;
	public ButtonIn3D resetButton;
	
	/// <summary>
	/// Static, so setting it from elsewhere blocks the reset on every investors overlay.
	/// </summary>
	public static bool doNotAllowReset = false;
	
	public bool allowResetOnlyWithNoCompetitors;
	public string notYetEliminatedText = "You must eliminate the competition before going public!";
	public string investorTitle = "investor";
	
	void Start() {
		// Wrapped once at 40 characters, before any frame displays it.
		notYetEliminatedText = AltaNix.Utilities.WrapText(notYetEliminatedText, 40);
	}

	void Update () {
		careerInvestors.text = "Career " + investorTitle + "s: " + CapUtility.NumberToNamedString(CapGameManager.careerInvestors, true);
		investorsSpent.text = "Total " + investorTitle + "s spent: " + CapUtility.NumberToNamedString(CapGameManager.investorsSpent, true);
		activeInvestors.text = "Active remaining " + investorTitle + "s: " + CapUtility.NumberToNamedString(CapGameManager.activeInvestors, true);
		// The bonus is a fraction shown as a percentage with one decimal, so 0.025 reads "2.5%".
		investorsBonus.text = "Bonus for each " + investorTitle + ": " + (CapGameManager.bonusPerInvestor * 100).ToString("0.0") + "%";
		// Re-enabled every frame, and each blocking branch below turns it back off.
		resetButton.gameObject.SetActive(true);
		
		// A living competitor blocks the reset whenever the flag is on; without the flag, only a
		// competitor that is not the last one blocks it. After that come zero investors earned,
		// then doNotAllowReset.
		if (allowResetOnlyWithNoCompetitors && CompetitorOutput.targetCompetitor != null) {
			investorsSinceReset.text = notYetEliminatedText;
			resetButton.gameObject.SetActive(false);
		} else if (!allowResetOnlyWithNoCompetitors && CompetitorOutput.targetCompetitor != null && !CompetitorOutput.targetCompetitor.isLastCompetitor) {
			investorsSinceReset.text = notYetEliminatedText;
			resetButton.gameObject.SetActive(false);
		} else if (CapGameManager.investorsSinceReset == 0) {
			investorsSinceReset.text = "Go make money! You need more money to earn " + investorTitle + "s!";
			resetButton.gameObject.SetActive(false);
		} else if (doNotAllowReset) {
			investorsSinceReset.text = "Not allowed while battle underway!";
			resetButton.gameObject.SetActive(false);
		} else {
			investorsSinceReset.text = "Restart and gain " + CapUtility.NumberToNamedString(CapGameManager.investorsSinceReset, true) + " " + investorTitle + "s!";
		}
		
		if (resetButton.IsTapped()) {
			CapGameManager.instance.HideOverlay();
			CapGameManager.DoInvestorReset();
			gameObject.SetActive(false);
		}
	}
}
