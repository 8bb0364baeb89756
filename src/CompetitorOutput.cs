/*
 * Drives the on-screen panel for whichever rival the shared target index points at. Each frame,
 * Update first skips past rivals whose next enterprise is already owned and hides the panel once
 * every rival is gone. It then turns button input into poach fills and buyouts, and
 * UpdateInterface refreshes text, tints, visibility and the fill bar. A static selectedOutput lets
 * only one panel at a time show its expanded view. For an undestroyable last rival the panel also
 * draws a random-walk market ticker that sets the poach price modifier of that rival.
 */
using UnityEngine;




public class CompetitorOutput : MonoBehaviour {	

	public TextMesh titleText;

	public ButtonIn3D iconButton;
	public ButtonIn3D poachButton;
	public ButtonIn3D hostileTakeoverButton;
	public TextMesh employeesIndicator;
	public TextMesh costIndicator;
	public TextMesh costNameIndicator;
	public TextMesh countdownIndicator;
	public TextMesh poachCostIndicator;
	public EnergyBar fillBar;
	public bool expandOnClick;
	public bool pinToBuilding;
	public bool flashOnCanAfford = false;

	public bool fillUsingFillBarClick = false;
	public bool fillUsingIconClick = true;
	public bool turboFillOnHold = true;

	private Material originalCompetitorButtonMaterial;
	public Material lastCompetitorButtonMaterial;
	private Vector3 iconStartScale;
	private Material originalBarMat;
	private static Material turboBarMat;
	private Competitor previousCompetitor;

	/// <summary>
	/// The ticker keeps a fixed window of 30 world-space points, oldest first.
	/// </summary>
	private const int numberOfPoints = 30;
	public LineRenderer lineRender;
	private Vector3[] points = new Vector3[numberOfPoints];
	private float lastUpdate;
	private float updateInterval = 0.4f;

	public Vector3 tickerScale = new Vector3(1,1,1);
	public Vector3 tickerOffset = new Vector3(0,0,0);


	private void Start () {
		lastUpdate = Time.time;

		originalCompetitorButtonMaterial = poachButton.GetComponent<Renderer>().material;
		iconStartScale = iconButton.transform.localScale;
		originalBarMat = fillBar.GetComponent<Renderer>().material;
		// Shared by all panels and loaded from Resources only once.
		if (turboBarMat == null) turboBarMat = Resources.Load("TurboBar") as Material;
		ResetTicker();
	}

	/// <summary>
	/// Null once the target index has moved past the last rival.
	/// </summary>
	public static Competitor targetCompetitor {
		get {
			if (Competitor.targetCompetitorIndex >= CapGameManager.instance.competitors.Count)
				return null;
			return CapGameManager.instance.competitors[Competitor.targetCompetitorIndex];
		}
	}

	/// <summary>
	/// True when the target has reached the end that the destruction setting allows: past the last
	/// rival if it can be destroyed, otherwise on it.
	/// </summary>
	public static bool areAllCompetitorsEliminated {
		get {
			if (CapGameManager.instance.allowDestructionOfLastCompetitor) {
				if (Competitor.targetCompetitorIndex >= CapGameManager.instance.competitors.Count)
					return true;
			}
			else if (Competitor.targetCompetitorIndex >= (CapGameManager.instance.competitors.Count - 1)) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// When the target index has gone past every rival, this reports the statistic and shows the
	/// victory overlay plus an optional delayed one. It then deactivates this panel so Update
	/// stops.
	/// </summary>
	private void CheckForEndOfCompetitors () {
		if (Competitor.targetCompetitorIndex >= CapGameManager.instance.competitors.Count) {
			Kongregate.SubmitStatistic("DestroyingCompetition", 1);
			ViewManager.ShowAchievementOverlay("CONGRATULATIONS!", "All competition eliminated!",
			                                   CapGameManager.instance.gameLogoMaterial.mainTexture);
			if (CapGameManager.instance.lastCompetitorDefeatedOverlay) {
				CapGameManager.instance.ShowGenericOverlayDelayed(CapGameManager.instance.lastCompetitorDefeatedOverlay, false, false, 8f);
			}
			gameObject.SetActive(false);
			enabled = false;
		}
	}

	private void TargetNextCompetitor () {
		Competitor.IncrementTarget();
		CheckForEndOfCompetitors();
	}

	private void Update() {

		// Advances past each rival whose next enterprise is already owned. The enterprise count
		// bounds the loop, so a run of owned enterprises is skipped within one frame.
		for (int i = 0; targetCompetitor != null && targetCompetitor.nextEnterprise != null && targetCompetitor.nextEnterprise.quantity > 0 && i < CapGameManager.instance.enterprises.Count; i++)
			TargetNextCompetitor();

		CheckForEndOfCompetitors();

		if (targetCompetitor == null)
			return;

		titleText.text = targetCompetitor.name;

		// Holding the poach button retries DoFill every frame, which ignores the call while a fill
		// runs. It also marks this panel selected and keeps turbo requested each frame.
		if (poachButton && poachButton.IsHeld()) {
			targetCompetitor.DoFill();
			selectedOutput = this;
			if (turboFillOnHold) targetCompetitor.DoTurboFill();
		}

		if (hostileTakeoverButton && hostileTakeoverButton.IsTapped()) {
			// The target moves on only after a successful buyout.
			if (targetCompetitor.Buyout()) {
				TargetNextCompetitor();
			}
		}

		if (fillUsingFillBarClick && fillBar && fillBar.GetComponent<ButtonIn3D>().IsHeld()) {
			targetCompetitor.DoFill();
			if (turboFillOnHold) targetCompetitor.DoTurboFill();
		}
		if (fillUsingIconClick && iconButton && iconButton.IsTapped()) {
			if (expandOnClick && targetCompetitor.quantity > 0)
				selectedOutput = this;
			targetCompetitor.DoFill();
		}

		UpdateInterface();

		if (pinToBuilding) {
			Vector3 worldPos = CapGameManager.GetBuildingTopScreenPosition(Competitor.targetCompetitorIndex, true);
			worldPos.z = 10;
			transform.position = Camera.main.ScreenToWorldPoint(worldPos);
		}
	}

	void OnActivate() {

	}

	static CompetitorOutput selectedOutput = null;

	void UpdateInterface() {

		if (!CapGameManager.isLoaded)
			return;

		if (!targetCompetitor)
			return;

		EnterpriseOutput.UpdateCountdownTimer(targetCompetitor.fillRate, targetCompetitor.fillAmount, countdownIndicator);

		// Materials are swapped only when the target changes, not every frame.
		if (targetCompetitor != previousCompetitor) {
			previousCompetitor = targetCompetitor;
			iconButton.GetComponent<Renderer>().material = targetCompetitor.iconMaterial;
			if (targetCompetitor.isLastCompetitor && !CapGameManager.instance.allowDestructionOfLastCompetitor) {
				poachButton.GetComponent<Renderer>().material = lastCompetitorButtonMaterial;
			}
			else {
				poachButton.GetComponent<Renderer>().material = originalCompetitorButtonMaterial;
			}
		}

		string moneyAmountString;
		string moneyNameString;
		double cost = targetCompetitor.GetCostForAmount(1);

		CapUtility.NumberToNamedStrings(cost, out moneyAmountString, out moneyNameString, true);
		costIndicator.text = CapGameManager.instance.currencySymbol + moneyAmountString;
		costNameIndicator.text = moneyNameString;

		// An undestroyable last rival cannot be bought out, so its cost slot shows the poach
		// modifier as a percentage instead: 1.2 reads as 120%.
		if (targetCompetitor.isLastCompetitor && !CapGameManager.instance.allowDestructionOfLastCompetitor) {
			costIndicator.text = string.Empty + (targetCompetitor.depleteModifier * 100.0).ToString("0") + "%";
			costNameIndicator.text = string.Empty;
		}

		employeesIndicator.text = targetCompetitor.quantity.ToString();
		poachCostIndicator.text = CapGameManager.instance.currencySymbol + CapUtility.NumberToNamedString(targetCompetitor.depleteCost, false);

		// A bright tint when affordable, a dim translucent grey otherwise.
		if (targetCompetitor.canAffordPoach)
			poachButton.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.6f, 0.5f, 0.3f, 1));
		else
			poachButton.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.3f, 0.3f, 0.3f, 0.25f));

		if (targetCompetitor.canAffordHostileTakeover)
			hostileTakeoverButton.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.6f, 0.5f, 0.3f, 1));
		else
			hostileTakeoverButton.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.3f, 0.3f, 0.3f, 0.25f));

		if (targetCompetitor.canAffordPoach || targetCompetitor.canAffordHostileTakeover) {
			if (expandOnClick && targetCompetitor.quantity > 0) {
				iconButton.transform.GetChild(0).GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.7f, 0.5f, 0.3f, 1));
			}
		}
		else {
			if (expandOnClick && targetCompetitor.quantity > 0) {
				iconButton.transform.GetChild(0).GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 1));
			}
		}

		// In expanded mode only the selected panel shows its cost and poach button, with its icon
		// enlarged 1.5 times and brought forward to z -1. Every other panel falls back to the base
		// scale and z 0.
		if (expandOnClick) {

			if (iconButton.IsMouseOver() || iconButton.IsTapped()) {
				if (targetCompetitor.quantity > 0)
					selectedOutput = this;
			}
		
			costIndicator.gameObject.SetActive(false);
			costNameIndicator.gameObject.SetActive(false);
			poachButton.gameObject.SetActive(false);

			iconButton.transform.localScale = iconStartScale;
			
			Vector3 iconPosition = iconButton.transform.localPosition;
			iconPosition.z = 0;
			if (selectedOutput == this) {
				iconPosition.z = -1;
				costIndicator.gameObject.SetActive(true);
				costNameIndicator.gameObject.SetActive(true);
				poachButton.gameObject.SetActive(true);

				iconButton.transform.localScale = iconStartScale * 1.5f;
			}
			iconButton.transform.localPosition = iconPosition;
		}
		else {
			costIndicator.gameObject.SetActive(true);
			costNameIndicator.gameObject.SetActive(true);
		}

		// With no heads left, the fill controls are hidden and the rest of the refresh, including
		// the fill bar and ticker, is skipped.
		if (targetCompetitor.quantity == 0) {
			countdownIndicator.gameObject.SetActive(false);
			poachCostIndicator.gameObject.SetActive(false);
			fillBar.gameObject.SetActive(false);
			poachButton.gameObject.SetActive(false);
			return;
		}

		if (targetCompetitor.isLastCompetitor && !CapGameManager.instance.allowDestructionOfLastCompetitor) {
			hostileTakeoverButton.gameObject.SetActive(false);
			employeesIndicator.gameObject.SetActive(false);
			iconButton.gameObject.SetActive(true);
			countdownIndicator.gameObject.SetActive(true);
			poachCostIndicator.gameObject.SetActive(true);
			fillBar.gameObject.SetActive(true);
			if (!expandOnClick) {
				poachButton.gameObject.SetActive(true);
			}
		}
		else {
			iconButton.gameObject.SetActive(true);
			employeesIndicator.gameObject.SetActive(true);
			countdownIndicator.gameObject.SetActive(true);
			poachCostIndicator.gameObject.SetActive(true);
			fillBar.gameObject.SetActive(true);
			if (!expandOnClick) {
				poachButton.gameObject.SetActive(true);
			}
		}

		// The countdown is hidden when its text is empty or a fill takes under a second.
		if (countdownIndicator.text == string.Empty || targetCompetitor.fillRate < 1) {
			countdownIndicator.gameObject.SetActive(false);
		}
		else {
			countdownIndicator.gameObject.SetActive(true);
		}

		SetFillBar();
		if (targetCompetitor.isLastCompetitor && !CapGameManager.instance.allowDestructionOfLastCompetitor) {
			DrawMarketTicker();
		}
	}
	
	private void SetFillBar() {
		if (!fillBar) {
			Debug.LogError("No bar assigned to "+name);
			return;
		}
		
		if (targetCompetitor.quantity == 0) {
			fillBar.percentageToDraw = 0;
			return;
		}


		if (targetCompetitor.isTurboFilling) {
			// Renderer.material returns an instance whose name carries the " (Instance)" suffix,
			// so the suffix is stripped before comparing. The material is reassigned only when the
			// wrong one is showing, and texture coordinates are refreshed after a swap.
			if (fillBar.GetComponent<Renderer>().material.name.Replace(" (Instance)",string.Empty) != turboBarMat.name) {
				fillBar.GetComponent<Renderer>().material = turboBarMat;
				fillBar.UpdateTextureCoords();
			}
		}
		else {
			if (fillBar.GetComponent<Renderer>().material.name.Replace(" (Instance)",string.Empty) != originalBarMat.name) {
				fillBar.GetComponent<Renderer>().material = originalBarMat;
				fillBar.UpdateTextureCoords();
			}
		}

		if (targetCompetitor.isFillRateSolid && targetCompetitor.isFilling) {
			fillBar.gameObject.GetComponent<Flash>().enabled = true;
			fillBar.percentageToDraw = 1;
		}
		else {
			// The bar empties as the fill progresses: fillAmount 0.25 draws 75%.
			fillBar.percentageToDraw = (1 - (float)targetCompetitor.fillAmount);
		}
	}

	private void DrawMarketTicker(){
		lineRender.SetVertexCount (numberOfPoints);

		// Every 0.4 s the market value takes a random step of up to ±0.2, kept within -1 to 1. The
		// poach modifier follows as 1 + 0.8 × value, which spans 0.2 to 1.8, and it stays put
		// while a fill is running.
		if (Time.time > lastUpdate + updateInterval){
			lastUpdate = Time.time;

			targetCompetitor.marketValue += Random.Range(-0.2f,0.2f);
			targetCompetitor.marketValue = Mathf.Clamp(targetCompetitor.marketValue,-1f,1f);
			if (!targetCompetitor.isFilling) {
				targetCompetitor.depleteModifier = 1 + targetCompetitor.marketValue * 0.8f;
			}

			AddNewPoint(targetCompetitor.marketValue);		
			AssignPointsToLine();
		}
	}

	/// <summary>
	/// Shifts every point one slot older and 0.2 × tickerScale.x to the left, then appends the new
	/// value at the right end, offset from the position of the panel.
	/// </summary>
	private void AddNewPoint(float yValue){
		for (int i = 1; i < numberOfPoints; i++){
			points[i - 1] = points[i];
			points[i - 1] -= new Vector3(0.2f * tickerScale.x,0,0);
		}
		
		points[numberOfPoints - 1] = this.transform.position + tickerOffset + new Vector3(0, tickerScale.y * yValue,0);
	}

	private void AssignPointsToLine() {
		for (int i = 0; i < numberOfPoints; i++) {
			lineRender.SetPosition(i,points[i]);
		}
	}

	/// <summary>
	/// Flattens the ticker to a line at the current position of the panel plus the offset.
	/// </summary>
	public void ResetTicker() {
		for (int i = 0; i < numberOfPoints; i++){
			points[i] = this.transform.position + tickerOffset;
		}
	}
}
