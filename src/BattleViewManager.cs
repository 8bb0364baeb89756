/*
 * Switches the battle camera between a free-movement battle view and an overview handled by
 * ViewManager. SetBattleView enables CameraFollowSmooth and disables LerpAngle, LookAt and MoveTo,
 * while EndBattleView reverses most of that; each component is touched only if present. Update
 * toggles the mode from ViewManager's view button, hides battle buttons in overview, and in free
 * movement updates the view, raising the camera fourfold in overhead mode.
 */
using UnityEngine;

public class BattleViewManager : MonoBehaviour
{
	public Camera battleCamera;
	public Light directionalLight;
	public GameObject[] uiObjects;
	public GameObject buildConfirmationOverlay;
	public GameObject removeConfirmationOverlay;

	/// <summary>
	/// Set by SetBattleView and read by Update each frame; EndBattleView leaves it unchanged.
	/// </summary>
	private bool isOverheadView = false;

	void Start()
	{
		ViewManager.instance.Start();
		// Falls back to the main camera when none is assigned, then starts in the battle view with
		// overlays on.
		if ( battleCamera == null )
		{
			battleCamera = Camera.main;
		}

		if ( ViewManager.instance && ViewManager.instance.inGameUI )
		{
			ViewManager.instance.inGameUI.SetActive( true );
		}

		SetBattleView( false );
	}

	public void EndBattleView( bool turnOnOverlays = true )
	{
		// Hands the camera back to LookAt and MoveTo and stops following; does nothing when there
		// is no ViewManager.
		if ( ViewManager.instance )
		{
			if ( turnOnOverlays )
			{
				ViewManager.instance.TurnOnAllInGameOverlays();
			}

			if ( battleCamera.GetComponent<LerpAngle>() )
			{
				battleCamera.GetComponent<LerpAngle>().enabled = false;
			}

			if ( battleCamera.GetComponent<LookAt>() )
			{
				battleCamera.GetComponent<LookAt>().enabled = true;
			}

			if ( battleCamera.GetComponent<MoveTo>() )
			{
				battleCamera.GetComponent<MoveTo>().enabled = true;
				battleCamera.GetComponent<MoveTo>().MoveIn( -1 );
			}

			if ( battleCamera.GetComponent<CameraFollowSmooth>() )
			{
				battleCamera.GetComponent<CameraFollowSmooth>().enabled = false;
			}
		}
	}

	public void SetBattleView( bool turnOffOverlays = true, bool isOverheadView = false )
	{
		this.isOverheadView = isOverheadView;

		if ( ViewManager.instance )
		{
			ViewManager.instance.SetViewMode( ViewManager.Mode.FreeMovement );

			if ( turnOffOverlays )
			{
				ViewManager.instance.TurnOffAllInGameOverlays();
			}
			else
			{
				ViewManager.instance.TurnOnAllInGameOverlays();
			}

			if ( battleCamera.GetComponent<LerpAngle>() )
			{
				battleCamera.GetComponent<LerpAngle>().enabled = false;
			}

			if ( battleCamera.GetComponent<LookAt>() )
			{
				battleCamera.GetComponent<LookAt>().enabled = false;
			}

			if ( battleCamera.GetComponent<MoveTo>() )
			{
				battleCamera.GetComponent<MoveTo>().enabled = false;
			}

			if ( battleCamera.GetComponent<CameraFollowSmooth>() )
			{
				battleCamera.GetComponent<CameraFollowSmooth>().enabled = true;
			}
		}
	}

	public void Update()
	{
		// Check if view button tapped (zoom to target V1)
		if ( ViewManager.instance.viewButton.IsTapped() )
		{
			// The view button flips between overview and free movement.
			if ( ViewManager.instance.GetMode() == ViewManager.Mode.Overview )
			{
				SetBattleView( false );
			}
			else if ( ViewManager.instance.GetMode() == ViewManager.Mode.FreeMovement )
			{
				EndBattleView();
				ViewManager.instance.SetViewMode( ViewManager.Mode.Overview );
			}
		}

		// Check if auto-hide done
		if ( ViewManager.instance.autoHideOutputButton && ViewManager.instance.autoHideOutputButton.IsTapped() )
		{
			EnterpriseOutput.ToggleAutoHide();
		}

		// In overview the method stops here, so neither the free-movement view nor the overhead
		// height is updated.
		if ( ViewManager.instance.GetMode() == ViewManager.Mode.Overview )
		{
			BattleManager.instance.HideAllBattleButtons();
			return;
		}
		else
		{
			BattleManager.instance.ShowAllBattleButtons();
		}

		ViewManager.instance.UpdateFreeMovementView();

		// Adjust for overhead view
		if ( isOverheadView )
		{
			// UpdateFreeMovementView has just set the height from the zoom, so this makes it four
			// times that.
			battleCamera.GetComponent<CameraFollowSmooth>().heightFromTarget *= 4f;
		}
	}

	void LateUpdate()
	{
		// Panning is checked after Update has moved the camera, and only outside overview.
		if ( ViewManager.instance.GetMode() != ViewManager.Mode.Overview )
		{
			ViewManager.instance.CheckForPanning();
		}
	}

	public void HideUIObjects()
	{
		// Removal mode uses this to hide the regular battle UI; ShowUIObjects restores it.
		foreach ( var uiObject in uiObjects )
		{
			uiObject.gameObject.SetActive( false );
		}
	}

	public void ShowUIObjects()
	{
		foreach ( var uiObject in uiObjects )
		{
			uiObject.gameObject.SetActive( true );
		}
	}
}
