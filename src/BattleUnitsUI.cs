/*
 * Builds and drives a tabbed panel for training soldiers and building towers. Awake creates four
 * soldier panels and four tower panels from prefabs, each with an icon. Update refreshes soldier
 * counts, switches the static mode from three tab buttons, and then lets the soldier, building or
 * siege view show its content while the others hide theirs. The building view checks for open
 * sites through BattleTowerSite, tints its build button by affordability and places a new tower on
 * the first open site when tapped. The remove button starts BattleTowerSite's removal mode.
 */
using UnityEngine;

public class BattleUnitsUI : MonoBehaviour
{
	public bool showDebug;
	public GameObject soldierTrainUIPrefab;
	public GameObject battleTowerBuildUIPrefab;
	public GameObject soldierIconPrefab;

	private SoldierStatsUI[] soldierUIArray;
	private GameObject[] buildingUIArray;
	private GameObject[] buildingIcons;
	private enum Mode { Soldiers, Buildings, SiegeEquipment };
	/// <summary>
	/// Static, so the chosen tab survives this object being recreated, and Awake restores the
	/// remove button for it.
	/// </summary>
	private static Mode mode = Mode.Soldiers;
	private ButtonIn3D soldiersButton;
	private ButtonIn3D buildingsButton;
	/// <summary>
	/// Assigned in the inspector, unlike the tab buttons, which Awake finds by child name.
	/// </summary>
	public ButtonIn3D removeBuildingsButton;
	private ButtonIn3D siegeEquipmentButton;
	private BattleManager battleManager;
	private GameObject comingSoonText;

	void Awake()
	{
		// The tab buttons must exist as children with these exact names.
		soldiersButton = transform.FindChild( "SoldiersButton" ).GetComponent<ButtonIn3D>();
		buildingsButton = transform.FindChild( "BuildingsButton" ).GetComponent<ButtonIn3D>();
		siegeEquipmentButton = transform.FindChild( "SiegeEquipmentButton" ).GetComponent<ButtonIn3D>();
		battleManager = FindObjectOfType<BattleManager>();
		removeBuildingsButton.gameObject.SetActive( mode == Mode.Buildings );
		SetupUI();
	}

	void SetupUI()
	{
		// Soldier UI
		soldierUIArray = new SoldierStatsUI[4];
		// Soldier panels use indices 0 to 3 in a 2 by 2 grid at x = ±3.2; tower panels below use
		// indices 1 to 4, and tower index n lands in slot n - 1.
		soldierUIArray[ 0 ] = SetupSoldierUI( 0, new Vector3( -3.2f, 0.95f, 0f ) );
		soldierUIArray[ 1 ] = SetupSoldierUI( 1, new Vector3( 3.2f, 0.95f, 0f ) );
		soldierUIArray[ 2 ] = SetupSoldierUI( 2, new Vector3( -3.2f, -3f, 0f ) );
		soldierUIArray[ 3 ] = SetupSoldierUI( 3, new Vector3( 3.2f, -3f, 0f ) );

		// Building UI
		buildingUIArray = new GameObject[ 4 ];
		buildingIcons = new GameObject[ buildingUIArray.Length ];
		buildingUIArray[ 0 ] = SetupBattleTowerUI( 1, new Vector3( -3.2f, 0.85f, 0f ) );
		buildingUIArray[ 1 ] = SetupBattleTowerUI( 2, new Vector3( 3.2f, 0.85f, 0f ) );
		buildingUIArray[ 2 ] = SetupBattleTowerUI( 3, new Vector3( -3.2f, -3.1f, 0f ) );
		buildingUIArray[ 3 ] = SetupBattleTowerUI( 4, new Vector3( 3.2f, -3.1f, 0f ) );
	}

	SoldierStatsUI SetupSoldierUI( int soldierIndex, Vector3 localPosition )
	{
		// Creates a panel under this object, adds a scaled icon with two of its children hidden,
		// renders the soldier of this index into it and fills in the stats.
		GameObject soldierTrainingUIObject = (GameObject)Instantiate( soldierTrainUIPrefab );
		SoldierStatsUI soldierUI = soldierTrainingUIObject.GetComponent<SoldierStatsUI>();
		soldierUI.transform.parent = transform;
		soldierUI.transform.localPosition = localPosition;

		GameObject soldierIcon = (GameObject)Instantiate( soldierIconPrefab );
		soldierIcon.transform.parent = soldierUI.transform;
		soldierIcon.transform.localPosition = new Vector3( -2f, 0.35f, -1f );
		soldierIcon.transform.localScale *= 1.8f;
		soldierIcon.transform.GetChild( 3 ).gameObject.SetActive( false );
		soldierIcon.transform.GetChild( 4 ).gameObject.SetActive( false ); // Archer arrow
		Soldier soldier = Soldier.LoadInstance( soldierIndex );
		soldier.MakeIcon( soldierIcon.transform, false );

		soldierUI.UpdateStats( soldier, soldierIndex );

		soldierUI.icon = soldierIcon;

		return soldierUI;
	}

	GameObject SetupBattleTowerUI( int towerIndex, Vector3 localPosition )
	{
		// Uses the same layout as the soldier panels, but the icon shows a tower instance whose
		// scale is matched to the panel before MakeIcon. The icon is recorded so UpdateBuildingUI
		// can later read the tower's type and tag from it.
		GameObject buildingUI = (GameObject)Instantiate( battleTowerBuildUIPrefab );
		buildingUI.transform.parent = transform;
		buildingUI.transform.localPosition = localPosition;

		GameObject towerIcon = (GameObject)Instantiate( soldierIconPrefab );
		towerIcon.transform.parent = buildingUI.transform;
		towerIcon.transform.localPosition = new Vector3( -2f, 0.35f, -1f );
		towerIcon.transform.localScale *= 1.8f;
		towerIcon.transform.GetChild( 3 ).gameObject.SetActive( false );
		towerIcon.transform.GetChild( 4 ).gameObject.SetActive( false ); // Archer arrow

		BattleTower tower = BattleTower.LoadInstance( towerIndex );
		tower.transform.localScale = buildingUI.transform.localScale;
		tower.MakeIcon( towerIcon.transform, false );

		UpdateBattleTowerStats( buildingUI, tower );

		buildingIcons[ towerIndex - 1 ] = towerIcon;

		return buildingUI;
	}

	void Update()
	{
		for ( int i = 0; i < soldierUIArray.Length; i++ )
		{
			// Soldier panel i shows the total from playerQueues slot i.
			int soldierCount = 0;
			if ( battleManager.playerQueues != null && battleManager.playerQueues.Length > i )
			{
				// A slot without a queue shows 0.
				soldierCount = battleManager.playerQueues[ i ].totalAmount;
			}

			soldierUIArray[ i ].icon.transform.GetChild( 0 ).GetComponent<TextMesh>().text = "" + soldierCount;
		}

		// Tabs are checked in order, so if several are tapped in one frame the last one checked
		// wins.
		if ( soldiersButton.IsTapped() )
		{
			removeBuildingsButton.gameObject.SetActive( false );
			mode = Mode.Soldiers;
		}

		if ( buildingsButton.IsTapped() )
		{
			removeBuildingsButton.gameObject.SetActive( true );
			mode = Mode.Buildings;
		}

		if ( siegeEquipmentButton.IsTapped() )
		{
			removeBuildingsButton.gameObject.SetActive( false );
			mode = Mode.SiegeEquipment;
		}

		// Check if removing buildings
		if ( removeBuildingsButton.IsTapped() )
		{
			// Hides the overlay before entering removal mode, whose own overlay and camera view
			// then take over.
			CapGameManager.instance.HideOverlay();
			BattleTowerSite.StartRemoveBuildingInterface();
		}

		// Each updater hides its own content when the mode is not its own, so only the active tab
		// shows.
		UpdateSoldierUI();
		UpdateBuildingUI();
		UpdateSiegeEngineUI();
	}

	void UpdateSiegeEngineUI()
	{
		if ( mode != Mode.SiegeEquipment )
		{
			if ( comingSoonText != null )
			{
				comingSoonText.SetActive( false );
			}

			return;
		}

		// The label is created once, on first use, and then only toggled; it is rotated 45 degrees
		// and put on the UI layer.
		if ( comingSoonText == null )
		{
			comingSoonText = new GameObject();
			comingSoonText.transform.parent = transform;
			comingSoonText.transform.localPosition = new Vector3( 0, 0, -1 );
			comingSoonText.transform.eulerAngles = new Vector3( 0, 0, 45f );
			TextMesh textMesh = comingSoonText.AddComponent<TextMesh>();
			textMesh.text = "Coming Soon!";
			textMesh.fontSize = 48;
			comingSoonText.layer = LayerMask.NameToLayer( "UI" );
			textMesh.color = Color.black;
			textMesh.alignment = TextAlignment.Center;
			textMesh.anchor = TextAnchor.MiddleCenter;
			comingSoonText.transform.localScale = new Vector3( 0.2f, 0.2f, 0.2f );
		}

		comingSoonText.SetActive( true );
	}

	void UpdateSoldierUI()
	{
		if ( mode != Mode.Soldiers )
		{
			for ( int i = 0; i < soldierUIArray.Length; i++ )
			{
				soldierUIArray[ i ].gameObject.SetActive( false );
			}

			return;
		}

		for ( int i = 0; i < soldierUIArray.Length; i++ )
		{
			soldierUIArray[ i ].gameObject.SetActive( true );
			soldierUIArray[ i ].UpdateUI( i );
		}
	}

	void UpdateBattleTowerStats( GameObject buildingUI, BattleTower tower )
	{
		// Fills the panel's text children by fixed index: 2 is the name, 3 the description wrapped
		// at 33 characters, 4 and 5 the two cost strings with the currency symbol before the
		// first, 6 the max health, and 7 a support note for archer or wizard towers. Child 8 is
		// cleared and children 9 and 10 are hidden.
		string primaryCost, secondaryCost;
		CapUtility.NumberToNamedStrings( BattleManager.instance.GetBuildingCost( tower ), out primaryCost, out secondaryCost );

		buildingUI.transform.GetChild( 2 ).GetComponent<TextMesh>().text = tower.displayName;
		buildingUI.transform.GetChild( 3 ).GetComponent<TextMesh>().text = AltaNix.Utilities.WrapText( tower.description, 33 );
		buildingUI.transform.GetChild( 4 ).GetComponent<TextMesh>().text = CapGameManager.instance.currencySymbol + primaryCost;
		buildingUI.transform.GetChild( 5 ).GetComponent<TextMesh>().text = secondaryCost;
		buildingUI.transform.GetChild( 6 ).GetComponent<TextMesh>().text = "Damage points: " + tower.maxHealthPoints;
		buildingUI.transform.GetChild( 7 ).GetComponent<TextMesh>().text = string.Empty;

		if ( tower.type == BattleTower.Type.ArcherTower )
		{
			buildingUI.transform.GetChild( 7 ).GetComponent<TextMesh>().text = "Supports archers";
		}

		if ( tower.type == BattleTower.Type.WizardTower )
		{
			buildingUI.transform.GetChild( 7 ).GetComponent<TextMesh>().text = "Supports wizards";
		}

		buildingUI.transform.GetChild( 8 ).GetComponent<TextMesh>().text = string.Empty;
		buildingUI.transform.GetChild( 9 ).gameObject.SetActive( false );
		buildingUI.transform.GetChild( 10 ).gameObject.SetActive( false );
	}

	void UpdateBuildingUI()
	{
		if ( mode != Mode.Buildings )
		{
			for ( int i = 0; i < buildingUIArray.Length; i++ )
			{
				buildingUIArray[ i ].SetActive( false );
			}

			return;
		}

		for ( int i = 0; i < buildingUIArray.Length; i++ )
		{
			buildingUIArray[ i ].SetActive( true );

			// Child 1 of the panel is its build button and child 11 its warning text; the tower is
			// read from child 5 of the recorded icon.
			ButtonIn3D siteButton = buildingUIArray[ i ].transform.GetChild( 1 ).GetComponent<ButtonIn3D>();
			BattleTower tower = buildingIcons[ i ].transform.GetChild( 5 ).GetComponent<BattleTower>();
			TextMesh warningText = buildingUIArray[ i ].transform.GetChild( 11 ).GetComponent<TextMesh>();

			warningText.gameObject.SetActive( false );
			BattleTowerSite[] openSites = BattleTowerSite.GetOpenSitesOfType( tower.type, tower.tag );

			// A running battle takes priority over the no-open-sites warning.
			if ( battleManager.isBattleUnderway )
			{
				siteButton.gameObject.SetActive( false );
				warningText.text = "Cannot build while\nbattle is underway";
				warningText.gameObject.SetActive( true );
			}
			else if ( openSites == null )
			{
				siteButton.gameObject.SetActive( false );
				warningText.text = "No open buildings\nsites available";
				warningText.gameObject.SetActive( true );
			}
			else
			{
				siteButton.gameObject.SetActive( true );

				// Affordability only changes the tint and whether taps are acted on; the button
				// stays visible.
				if ( CapGameManager.money >= BattleManager.instance.GetBuildingCost( tower ) )
				{
					// Check for build if enough money available
					siteButton.GetComponent<Renderer>().material.SetColor( "_TintColor", new Color( 0.6f, 0.5f, 0.3f, 1f ) );
					if ( siteButton.IsTapped() )
					{
						CapGameManager.instance.HideOverlay();
						// Loads a new instance for panel i with the same i + 1 numbering as
						// SetupBattleTowerUI and places it at the first open site for its type and
						// tag.
						BattleTower newTower = BattleTower.LoadInstance( i + 1 );

						BattleTowerSite[] sites = BattleTowerSite.GetOpenSitesOfType( newTower.type, newTower.tag );

						if ( sites == null || sites.Length == 0 )
						{
							Debug.LogError( "UpdateBuildingUI ERROR: build site called for type '" + newTower.type + "' not no open sites found!" );
						}
						else
						{
							newTower.PlaceAtSite( sites[ 0 ], true );
						}
					}
				}
				else
				{
					// Draw button highlight dimmed
					siteButton.GetComponent<Renderer>().material.SetColor( "_TintColor", new Color( 0.3f, 0.3f, 0.3f, 0.25f ) );
				}

				// Stats are refreshed every frame while the tab is shown, so cost changes appear
				// without rebuilding the panel.
				UpdateBattleTowerStats( buildingUIArray[ i ], tower );
			}
		}
	}
}
