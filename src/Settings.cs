/*
 * A settings panel that polls its 3D buttons every frame and sends each tap to one action:
 * clipboard import or export of save data, clearing saved progress, cycling the cash display mode,
 * or toggling music. Import and clear only run from the callback of the fullscreen confirmation
 * overlay. Export runs right away, after its message is shown. Start hides the clipboard controls
 * on mobile and fills in the optional version label.
 */
using UnityEngine;
using AltaNix;

public class Settings : MonoBehaviour
{
	public ButtonIn3D				importButton;
	public ButtonIn3D				exportButton;
	public TextMesh					instructionsText;

	public ButtonIn3D				clearButton;
	public ButtonIn3D				displayToggleButton;
	public ButtonIn3D				musicToggleButton;
	
	public Material					displayBothMaterial;
	public Material					displayCashPerFillMaterial;
	public Material					displayCashPerSecMaterial;

	public TextMesh					version;

	//--------------------------------------------------------------------------
	// Use this for initialization
	void Start()
	{
		// The version label is optional; if it is unassigned, Unity's object check is false and
		// the label is skipped.
		if (version)
			version.text = "Version: " + CapGameManager.instance.gameVersion;

		// Clipboard import and export, along with their instructions, are hidden on mobile
		// platforms.
		if (Application.isMobilePlatform)
		{
			importButton.gameObject.SetActive(false);
			exportButton.gameObject.SetActive(false);
			instructionsText.gameObject.SetActive(false);
		}
	}
	

	//--------------------------------------------------------------------------
	// Perform the import from the user's clipboard.
	private void DoImport()
	{
		CapGameManager.ImportFromClipboard();
	}

	private void Update()
	{
		// Because this is an else-if chain, at most one button is handled per frame, and buttons
		// earlier in the chain win.
		if (importButton && importButton.IsTapped())
		{
			// Nothing is imported here; DoImport only runs when the overlay calls it back.
			ViewManager.instance.fullscreenConfirmationOverlay.ShowConfirmation
			(
				"Ready To Import!",
				("Highlight all your EXPORT code and copy it to your system "
				+"clipboard (CTRL-C/CMD-C).  Once it is in your system clipboard hit the button below.\n\nNote "
				+"that it should read 'BEGIN EXPORT -...- END EXPORT'.  If you see Asian characters, try "
				+"opening your text file in something other than Notepad! Also note that current "
				+"save game data will be overwritten!").WrapText(65),
				false,
				DoImport
			);
		}
		else if (exportButton && exportButton.IsTapped())
		{
			// The editor is grouped with WebGL, so running in the editor shows the "not supported"
			// message.
			if (Application.platform == RuntimePlatform.WebGLPlayer
			||	Application.isEditor)
			{
				if (ViewManager.instance)
				{
					ViewManager.instance.fullscreenConfirmationOverlay.ShowConfirmation
					(
						"Not supported!",
						"EXPORT is not yet supported in Chrome WebGL.   Please use FireFox or Internet Explorer!".WrapText(50),
						true,
						DoNothing
					);
				}
			}
			else
			{
				if (ViewManager.instance)
				{
					ViewManager.instance.fullscreenConfirmationOverlay.ShowConfirmation
					(
						"Exported Data!",
						"The EXPORT data has been placed in your system clipboard.  \n\nPaste (CTRL-V/CMD-V) in a text editor or Word and save off somewhere safe!".WrapText(50),
						true,
						DoNothing
					);
				}
			}
		
			// Export runs in both branches, even when the "not supported" message was shown or
			// ViewManager is missing, because it sits outside those checks.
			CapGameManager.ExportToClipboard();
		}
		else if (clearButton && clearButton.IsTapped())
		{
			// Clearing is deferred to OnClearConfirmed; the dialog has no title.
			ViewManager.instance.fullscreenConfirmationOverlay.ShowConfirmation
			(
				"",
				"All of your game items and progress will be cleared and gone!",
				false,
				OnClearConfirmed
			);
		}
		else if (displayToggleButton && displayToggleButton.IsTapped())
		{
			// The mode is toggled first and then read back, so the material matches the new mode;
			// any mode other than these three leaves the material unchanged.
			EnterpriseOutput.ToggleCashDisplayMode();

			if (EnterpriseOutput.cashDisplayMode == EnterpriseOutput.CashDisplayMode.Both)
				displayToggleButton.GetComponent<Renderer>().material = displayBothMaterial;
			else if (EnterpriseOutput.cashDisplayMode == EnterpriseOutput.CashDisplayMode.CashPerFill)
				displayToggleButton.GetComponent<Renderer>().material = displayCashPerFillMaterial;
			else if (EnterpriseOutput.cashDisplayMode == EnterpriseOutput.CashDisplayMode.CashPerSecond)
				displayToggleButton.GetComponent<Renderer>().material = displayCashPerSecMaterial;
		}
		else if (musicToggleButton && musicToggleButton.IsTapped())
		{
			MusicManager.ToggleMusic();
		}
	}
	

	//--------------------------------------------------------------------------
	// Callback passed to the fullscreen overlay to confirm clear.
	private void OnClearConfirmed()
	{
		CapGameManager.instance.ClearSavedData(string.Empty);
	}
	

	//--------------------------------------------------------------------------
	private void DoNothing() {}
}
