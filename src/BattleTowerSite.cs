/*
 * Marks places in the scene where a BattleTower can stand, keeps a static list of all such sites,
 * and runs the player's building-removal mode. A site counts as occupied when its first child
 * holds a BattleTower that is no longer being placed, so towers are attached by parenting them to
 * the site. The static queries all walk the shared sites array. The first site to reach Start
 * fills that array and a level load clears it, so a scan must run before any query.
 * SerializeAllSites and DeserializeAllSites save and restore each site's tower by uniqueID, one
 * line per site.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleTowerSite : MonoBehaviour
{
	/// <summary>
	/// Compared against a requested tower type by IsSiteMatch, where archer and wizard types are
	/// accepted for each other.
	/// </summary>
	public BattleTower.Type type;
	/// <summary>
	/// Cloned into the site by LoadPrefabsIntoSites, but only when the site has no child yet.
	/// </summary>
	public BattleTower prefabToInstallAtLoad;
	/// <summary>
	/// Key that ties a saved line back to this site; -1 means unset and makes Serialize write an
	/// empty entry. If two sites share an id, both save and load skip it.
	/// </summary>
	public int uniqueID = -1;

	public bool isOccupied
	{
		get
		{
			// True only when a first child exists and its BattleTower has finished placement, so a
			// tower still being placed leaves the site counted as free. The first child must carry
			// a BattleTower.
			return transform.childCount > 0 && transform.GetChild( 0 ).GetComponent<BattleTower>().isBeingPlaced == false;
		}
	}

	public bool isPlayer
	{
		get
		{
			// Ownership comes from the Unity tag; towers cloned into the site copy this tag.
			return tag == "Player";
		}
	}

	/// <summary>
	/// Shared by every static method here; stays null until ScanForSites runs.
	/// </summary>
	public static BattleTowerSite[] sites
	{
		get;
		private set;
	}

	public BattleTower occupant
	{
		get
		{
			// Null whenever isOccupied is false, including while the child tower is still being
			// placed.
			if ( isOccupied == false )
			{
				return null;
			}

			return transform.GetChild( 0 ).GetComponent<BattleTower>();
		}
	}

	private void Start()
	{
		// Only the first site to start scans; the rest find the array already filled. A level load
		// resets it so the new scene is scanned again.
		if ( sites == null )
		{
			ScanForSites();
		}
	}

	private void Awake()
	{
		// Add Flash script
		Flash flash = gameObject.AddComponent<Flash>();
		flash.flashInterval = 0.5f;
		flash.enabled = false;

		// Turn off renderer and collider
		GetComponent<Renderer>().enabled = false;
		GetComponent<Collider>().enabled = false;
	}

	private void LoadDefaultPrefabIntoSite()
	{
		// Copies the site's tag, position and rotation to the clone and parents it, which is what
		// makes the site count as occupied.
		if ( prefabToInstallAtLoad != null && transform.childCount == 0 )
		{
			GameObject towerClone = (GameObject)Instantiate( prefabToInstallAtLoad.gameObject );
			towerClone.tag = tag;
			towerClone.transform.position = transform.position;
			towerClone.transform.rotation = transform.rotation;
			towerClone.transform.parent = transform;
		}
	}

	public static void ScanForSites()
	{
		sites = FindObjectsOfType<BattleTowerSite>();
	}

	public static void LoadPrefabsIntoSites()
	{
		// Requires sites to be scanned; sites that already hold a child are left as they are.
		foreach ( var site in sites )
		{
			site.LoadDefaultPrefabIntoSite();
		}
	}

	public static void StartRemoveBuildingInterface()
	{
		// Opens removal mode by clearing any earlier selection, showing the remove overlay, hiding
		// the regular UI objects and switching to the overhead battle view; UpdateRemoveBuilding
		// does the per-frame work.
		selectedRemovalSite = null;

		BattleManager.instance.battleViewManager.removeConfirmationOverlay.SetActive( true );
		BattleManager.instance.battleViewManager.HideUIObjects();
		BattleManager.instance.battleViewManager.SetBattleView( true, true );

		isUserRemoving = true;
	}

	private void Update()
	{
		// Every site runs this each frame, but the static needsUpdate gate lets the removal logic
		// run only once per frame in total.
		UpdateRemoveBuilding();
	}

	private void LateUpdate()
	{
		// Re-arms the shared gate after all Update calls, so the first site to update next frame
		// runs the removal logic.
		needsUpdate = true;
	}

	private static bool needsUpdate = true;
	private static bool isUserRemoving = false;
	private static BattleTowerSite selectedRemovalSite = null;

	private void UpdateRemoveBuilding()
	{
		// Check if active
		if ( isUserRemoving == false || needsUpdate == false )
		{
			return;
		}

		needsUpdate = false;

		BattleManager.instance.battleViewManager.SetBattleView( true, true );

		// Check if done
		ButtonIn3D doneButton = BattleManager.instance.battleViewManager.removeConfirmationOverlay.transform.GetChild( 1 ).GetComponent<ButtonIn3D>();
		if ( doneButton.IsTapped() || BattleManager.instance.isBattleUnderway )
		{
			if ( selectedRemovalSite )
			{
				// Restores the selected site's normal color before leaving, undoing the red pulse.
				AltaNix.Utilities.ChangeColorRecursive( selectedRemovalSite.gameObject, Color.white );
			}

			isUserRemoving = false;
			needsUpdate = true;

			BattleManager.instance.battleViewManager.removeConfirmationOverlay.SetActive( false );
			TurnOffAllSiteIndicators();
			BattleManager.instance.battleViewManager.SetBattleView( false );
			BattleManager.instance.battleViewManager.ShowUIObjects();

			return;
		}

		// Check for removal
		ButtonIn3D removeConfirmationButton = BattleManager.instance.battleViewManager.removeConfirmationOverlay.transform.GetChild( 2 ).GetComponent<ButtonIn3D>();
		// The confirm button only shows once a site has been picked.
		if ( selectedRemovalSite )
		{
			removeConfirmationButton.gameObject.SetActive( true );

			if ( removeConfirmationButton.IsTapped() )
			{
				// The occupant runs its death handling, then is deactivated and unparented so the
				// site no longer holds it as a child.
				selectedRemovalSite.occupant.DoDeath( true );

				BattleTower occupantBase = selectedRemovalSite.occupant;
				if ( occupantBase )
				{
					occupantBase.gameObject.SetActive( false );
					occupantBase.transform.parent = null;
					Destroy( occupantBase );
				}

				isUserRemoving = false;

				needsUpdate = true;

				BattleManager.instance.battleViewManager.SetBattleView( false );
				BattleManager.instance.battleViewManager.ShowUIObjects();

				BattleManager.instance.battleViewManager.removeConfirmationOverlay.SetActive( false );
				TurnOffAllSiteIndicators();
				return;
			}
		}
		else
		{
			removeConfirmationButton.gameObject.SetActive( false );
		}

		// Check for site selections
		BattleTowerSite[] populatedSites = GetPopulatedSites( "Player" );
		if ( populatedSites == null )
		{
			return;
		}

		// Indicators are cleared each pass and turned back on only for what is still valid this
		// frame.
		TurnOffAllSiteIndicators();

		foreach ( BattleTowerSite site in populatedSites )
		{
			if ( selectedRemovalSite == site )
			{
				site.GetComponent<Flash>().enabled = true;
				site.GetComponent<Renderer>().enabled = true;

				Color color = Color.red;
				// Brightness pulses between 0.25 and 1 with a 2-second period: at
				// realtimeSinceStartup 1 the sine is 1 and the red is full, at 0 or 2 it drops to
				// 0.25. Real time keeps the pulse going regardless of the time scale.
				color *= 0.25f + 0.75f * Mathf.Abs( Mathf.Sin( Time.realtimeSinceStartup * Mathf.PI / 2f ) );
				AltaNix.Utilities.ChangeColorRecursive( site.gameObject, color );
			}

			// Enabling the collider lets the site's ButtonIn3D register taps.
			site.GetComponent<Collider>().enabled = true;
			ButtonIn3D siteButton = site.GetComponent<ButtonIn3D>();
			if ( siteButton.IsTapped() )
			{
				// Before switching the selection, the previous selection's color is reset to
				// white.
				if ( selectedRemovalSite )
				{
					site.GetComponent<Flash>().enabled = false;
					site.GetComponent<Renderer>().enabled = false;
					AltaNix.Utilities.ChangeColorRecursive( selectedRemovalSite.gameObject, Color.white );
				}

				selectedRemovalSite = site;
			}
		}
	}

	public static int GetActiveBarrackCount( bool countPlayerOnly = true )
	{
		// Counts player-tagged barracks sites whose occupant is active and at or above full
		// health; damaged barracks are not counted.
		int count = 0;

		foreach ( var site in sites )
		{
			if ( site.type == BattleTower.Type.Barracks && site.isOccupied && site.occupant.gameObject.activeSelf && site.isPlayer && site.occupant.healthPoints >= site.occupant.maxHealthPoints )
			{
				count += 1;
			}
		}

		return count;
	}

	void OnLevelWasLoaded( int level )
	{
		// Clearing the list makes the next Start rescan, so sites from the previous scene are not
		// reused.
		sites = null;
	}

	public static BattleTowerSite[] GetFilledSitesOfType( BattleTower.Type type, string tag )
	{
		// Unlike GetPopulatedSites, this needs an exact type match and checks that the site itself
		// is active; it returns null rather than an empty array when nothing qualifies.
		List<BattleTowerSite> filledSites = new List<BattleTowerSite>();

		foreach ( var site in sites )
		{
			if ( type == site.type && site.isOccupied && site.gameObject.activeSelf && site.tag == tag )
			{
				filledSites.Add( site );
			}
		}

		if ( filledSites.Count == 0 )
		{
			return null;
		}

		return filledSites.ToArray();
	}

	public static bool IsSiteMatch( BattleTower.Type type, BattleTowerSite site )
	{
		// Archer and wizard towers may use each other's sites; every other type needs an exact
		// match.
		if ( type == site.type )
		{
			return true;
		}

		// Check archer/wizard exceptions
		if ( type == BattleTower.Type.ArcherTower && site.type == BattleTower.Type.WizardTower )
		{
			return true;
		}

		if ( type == BattleTower.Type.WizardTower && site.type == BattleTower.Type.ArcherTower )
		{
			return true;
		}

		return false;
	}

	public static BattleTowerSite[] GetPopulatedSites( string tag )
	{
		// Returns sites with the given tag whose occupant is active, or null when there are none.
		List<BattleTowerSite> populatedSites = new List<BattleTowerSite>();

		foreach ( var site in sites )
		{
			if ( site.tag == tag && site.isOccupied && site.occupant.gameObject.activeSelf )
			{
				populatedSites.Add( site );
			}
		}

		if ( populatedSites.Count == 0 )
		{
			return null;
		}

		return populatedSites.ToArray();
	}

	public static BattleTowerSite[] GetOpenSitesOfType( BattleTower.Type type, string tag )
	{
		// A site with the given tag is open if it matches the type and is empty or holds an
		// inactive tower. Occupied sites holding the other of archer or wizard are also returned,
		// so building one of those can replace the other. Null means nothing was found.
		List<BattleTowerSite> openSites = new List<BattleTowerSite>();

		foreach ( var site in sites )
		{
			if ( site.tag == tag )
			{
				if ( IsSiteMatch( type, site ) )
				{
					if ( site.isOccupied == false || site.occupant.gameObject.activeSelf == false )
					{
						openSites.Add( site );
					}
				}

				if ( site.isOccupied )
				{
					if ( type == BattleTower.Type.WizardTower && site.tag == tag && site.occupant.type == BattleTower.Type.ArcherTower )
					{
						openSites.Add( site );
					}

					if ( type == BattleTower.Type.ArcherTower && site.tag == tag && site.occupant.type == BattleTower.Type.WizardTower )
					{
						openSites.Add( site );
					}
				}
			}
		}

		if ( openSites.Count == 0 )
		{
			return null;
		}

		return openSites.ToArray();
	}

	public static void TurnOffAllSiteIndicators()
	{
		// Puts every site back in its post-Awake state: no flash, no renderer, no collider.
		foreach ( var site in sites )
		{
			site.gameObject.GetComponent<Flash>().enabled = false;
			site.gameObject.GetComponent<Renderer>().enabled = false;
			site.gameObject.GetComponent<Collider>().enabled = false;
		}
	}

	private static void LoadTowerIntoSite( string prefabName, BattleTowerSite site, bool targetWithCamera = true )
	{
		// Clones the named prefab and hands placement to BattleTower.PlaceAtSite before starting
		// the build; a missing prefab is logged and nothing is placed.
		GameObject towerPrefab = BattleTower.LoadPrefab( prefabName );
		if ( towerPrefab == null )
		{
			Debug.LogError( "BattleTowerSite::LoadTowerIntoSite - could not load prefab: " + prefabName );
			return;
		}

		GameObject towerClone = (GameObject)Instantiate( towerPrefab );
		towerClone.GetComponent<BattleTower>().PlaceAtSite( site, false, targetWithCamera );
		towerClone.GetComponent<BattleTower>().StartBuild( false );
		towerClone.tag = site.tag;
	}

	private string Serialize()
	{
		// Writes one save line as uniqueID|payload. The payload is "empty" when the id is unset or
		// shared with another site, when there is no child, or when the child tower is dead;
		// otherwise it is the tower's own serialized text.
		if ( uniqueID == -1 )
		{
			Debug.LogError( "BattleTowerSite::Serialize - unique id not set: " + name );
			return "-1|empty";
		}

		BattleTowerSite[] matchingSites = System.Array.FindAll( sites, element => element.uniqueID == uniqueID );
		if ( matchingSites.Length >= 2 )
		{
			Debug.LogError( "BattleTowerSite::Serialize unique id found more than once! " + name + " - " + uniqueID );
			return uniqueID + "|empty";
		}

		if ( transform.childCount == 0 )
		{
			return uniqueID + "|empty";
		}

		BattleTower child = transform.GetChild( 0 ).GetComponent<BattleTower>();
		if ( child.isDead )
		{
			return uniqueID + "|empty";
		}

		return uniqueID + "|" + child.Serialize();
	}

	public static string SerializeAllSites()
	{
		// Wraps one line per site between a SITES header and an ENDLIST marker, for example SITES,
		// 3|empty, 5|<tower data>, ENDLIST.
		string serializeString = "SITES\n";

		foreach ( var site in sites )
		{
			serializeString += site.Serialize() + "\n";
		}

		serializeString += "ENDLIST\n";

		return serializeString;
	}

	public static void DeserializeAllSites( string[] lines, ref int index )
	{
		// Prepare specialists to respawn
		CapGameManager.instance.UpdateCompetitorBuildings();
		CapGameManager.instance.UpdatePlayerBuildings();

		// Prepare bases for new sites
		for ( int iSite = 0; iSite < sites.Length; iSite++ )
		{
			if ( sites[ iSite ].transform.parent != null )
			{
				BattleTower.CheckForBaseTransfer( sites[ iSite ].transform.parent.gameObject, false );
			}
		}

		// On entry index points at the header line and is moved past it; on a normal return it
		// rests on the ENDLIST line. Lines with an unknown or duplicate id are logged and skipped.
		index += 1;
		if ( index >= lines.Length )
		{
			Debug.LogError( "BattleTowerSite::DeserializeAllSites - no sites found" );
			return;
		}

		while ( index >= lines.Length || lines[ index ] != "ENDLIST" )
		{
			if ( index >= lines.Length )
			{
				Debug.LogError( "BattleTowerSite::DeserializeAllSites - no ENDLIST found" );
				return;
			}

			// Part 0 is the site id; part 1 is the tower data or "empty".
			string[] parts = lines[ index ].Split( '|' );

			int uniqueID = int.Parse( parts[ 0 ] );
			BattleTowerSite[] matchingSites = System.Array.FindAll( sites, element => element.uniqueID == uniqueID );
			if ( matchingSites == null || matchingSites.Length == 0 )
			{
				Debug.LogError( "BattleTowerSite::DeserializeAllSites - unique ID not found! " + uniqueID );
				index += 1;
				continue;
			}
			else if ( matchingSites.Length >= 2 )
			{
				Debug.LogError( "BattleTowerSite::DeserializeAllSites - Duplicate unique ID not found! " + uniqueID );
				index += 1;
				continue;
			}

			// Any line containing "empty" clears the site. Its children are destroyed from last to
			// first, so unparenting one does not shift the indices still to be visited.
			if ( lines[ index ].Contains( "empty" ) )
			{
				// Dump children
				for ( int iChild = matchingSites[ 0 ].transform.childCount - 1; iChild >= 0; iChild-- )
				{
					GameObject child = matchingSites[ 0 ].transform.GetChild( iChild ).gameObject;
					child.transform.parent = null;
					Destroy( child );
				}
			}
			else
			{
				// The text before the first '-' is the prefab name. The existing child is kept
				// only when its name contains that text; otherwise it is replaced with a fresh
				// build.
				string[] towerParts = parts[ 1 ].Split( '-' );

				if ( matchingSites[ 0 ].transform.childCount == 0 )
				{
					LoadTowerIntoSite( towerParts[ 0 ], matchingSites[ 0 ], false );
				}
				else if ( matchingSites[ 0 ].transform.GetChild( 0 ).name.Contains( towerParts[ 0 ] ) == false )
				{
					// Destory it
					GameObject child = matchingSites[ 0 ].transform.GetChild( 0 ).gameObject;
					child.transform.parent = null;
					Destroy( child );

					// Load new tower
					LoadTowerIntoSite( towerParts[ 0 ], matchingSites[ 0 ], false );
				}

				// Load values
				if ( matchingSites[ 0 ].transform.childCount > 0 )
					matchingSites[ 0 ].transform.GetChild( 0 ).GetComponent<BattleTower>().Deserialize( parts[ 1 ] );
			}

			// Advances to the next line; the loop stops on ENDLIST without moving past it.
			index += 1;
		}
	}
}
