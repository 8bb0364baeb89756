/*
 * Drives the main camera among overview, aerial fixed, free movement and external modes, switching
 * UI roots, civilian visibility and the achievement banner's slide path with each mode.
 * SetViewMode dispatches to Show methods that record the mode, toggle UI, enable the matching
 * camera components and run one update. Update then reruns the per-mode update each frame and
 * cycles modes on the view button. LateUpdate starts a pan on any mouse press not already taken by
 * a Button2D, switching to free movement, where dragging moves camera and look-at point together
 * inside cameraClickRange. A zoom factor scales the follow distance and height captured in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ViewManager : MonoBehaviour
{
	/// <summary>
	/// ToggleViewMode cycles through these by integer value, so their order sets the toggle order.
	/// </summary>
	public enum Mode
	{
		Overview=0,
		AerialFixed,
		FreeMovement,
		ExternalViewManager
	}

	private const float achievementShowTime  = 6;

	public bool hideCiviliansInOverview = true;



	public bool supportsExternalViewManager;
	public bool supportsAerialFixedMode;

	/// <summary>
	/// Replaced by Start's SetViewMode unless an external view manager is supported.
	/// </summary>
	Mode mode = Mode.AerialFixed;

	public Mode startingMode = Mode.FreeMovement;
	public ButtonIn3D viewButton;
	public ButtonIn3D autoHideOutputButton;
	public ButtonIn3D	rotateRightButton;
	public ButtonIn3D	rotateLeftButton;
	public ButtonIn3D	zoomInButton;
	public ButtonIn3D	zoomOutButton;
	
	public Camera mainCamera;
	public Camera uiCamera;

	public GameObject overviewUI;
	public GameObject inGameUI;
	
	public GameObject aerialCameraLocation;
	public GameObject aerialLookatLocation;
	public GameObject overviewCameraLocation;
	public GameObject overviewLookatLocation;
	
	public GameObject freeViewLookatLocation;
	/// <summary>
	/// Bounds for the look-at point while panning: x limits world X and y limits world Z, both -100
	/// to 100 by default.
	/// </summary>
	public Rect cameraClickRange = new Rect(-100,-100,200,200);
	
	public CompetitorOutput	cityCompetitorOutput;
	public CompetitorOutput	cityMarketOutput;
	
	public GameObject gameTopHeader;
	
	public GameObject achievementIndicator;
	public Vector3 achievementOffscreenTop;
	public Vector3 achievementOnscreenTop;
	public Vector3 achievementOffscreenLowerLeft;
	public Vector3 achievementOnscreenLowerLeft;
	
	public ConfirmationOverlay fullscreenConfirmationOverlay;
	
	public float targetCameraYRotationAngle;
	
	/// <summary>
	/// Set in Awake; the static members all go through it.
	/// </summary>
	public static ViewManager instance
	{
		get;
		private set;
	}

	public Mode GetMode()
	{
		return mode;
	}

	public static Camera staticMainCamera
	{
		get
		{
			return instance.mainCamera;
		}
	}

	void Awake()
	{
		instance = this;
		
		SetAchievementLowerLeft();
		// Base values read before any zoom, so zoom multiplies them: factor 2.5 on a base distance
		// of 10 gives 25.
		startingDistance = mainCamera.GetComponent<CameraFollowSmooth>().distanceFromTarget;
		startingHeight = mainCamera.GetComponent<CameraFollowSmooth>().heightFromTarget;
		
		
	}



	/// <summary>
	/// Range that UpdateFreeMovementView clamps zoomFactor to each frame.
	/// </summary>
	public float MinZoomFactor=.7f;
	public float MaxZoomFactor=5f;
	public float startingZoomFactor=2.5f;
	float zoomFactor;
	// Use this for initialization
	public void Start () 
	{
		zoomFactor = startingZoomFactor;
		
		if(!supportsExternalViewManager)
			SetViewMode(startingMode);
	}
	
	/// <summary>
	/// Pitch in degrees handed to LerpAngle in aerial view.
	/// </summary>
	float cameraTargetAngle = 15;
	
	/// <summary>
	/// Cleared whenever a pan starts, which releases the camera from the selected object.
	/// </summary>
	public GameObject selectedLookAtTarget; //public so enterprisebuilding and capgameman can force lookat an object
	
	float startingDistance;
	float startingHeight;
	Vector3 lastMouseClickLocation;
	// Update is called once per frame
	void Update () 
	 {
		if(viewButton.IsTapped())
		{
			ToggleViewMode();
		}
		
		if(autoHideOutputButton && autoHideOutputButton.IsTapped()) {
			EnterpriseOutput.ToggleAutoHide();
		}
		
		if(mode == Mode.AerialFixed)
		{
			UpdateAerialFixedView();
		}
		else if(mode == Mode.FreeMovement)
		{
			UpdateFreeMovementView();
		}
	}
	
	
	/// <summary>
	/// Shows the market panel only when the targeted competitor is the last one, otherwise the
	/// competitor panel; with no market panel the competitor panel is simply switched on. Nothing
	/// changes until CapGameManager is loaded.
	/// </summary>
	void SetCompetitorOutput()
	{
		if(!CapGameManager.isLoaded)
			return;

		if(cityMarketOutput == null)
		{
			if(cityCompetitorOutput != null)
			{
				cityCompetitorOutput.gameObject.SetActive(true);
			}
			return;
		}
		
		if(CompetitorOutput.targetCompetitor && CompetitorOutput.targetCompetitor.isLastCompetitor)
		{
			if(cityCompetitorOutput != null)
			{
				cityCompetitorOutput.gameObject.SetActive(false);
			}
			cityMarketOutput.gameObject.SetActive(true);
		}
		else
		{
			if(cityCompetitorOutput != null)
			{
				cityCompetitorOutput.gameObject.SetActive(true);
			}
			cityMarketOutput.gameObject.SetActive(false);
		}
	}
	
	void UpdateAerialFixedView()
	{
		mainCamera.GetComponent<LookAt>().enabled = false;
		LerpAngle  turnTo =mainCamera.GetComponent<LerpAngle>();
		turnTo.eulerTarget = new Vector3(cameraTargetAngle,0,0);
	
		// Moves the camera from the aerial location toward the look-at point by zoomInPercentage
		// of the gap: with the camera 10 units off and 0.7, the target ends 3 units off.
		Vector3 distanceVal =  aerialCameraLocation.transform.position  - aerialLookatLocation.transform.position;
		Vector3 zoomVal = distanceVal * zoomInPercentage;
		mainCamera.GetComponent<MoveTo>().moveToTargetPosition = aerialCameraLocation.transform.position - zoomVal;
		mainCamera.GetComponent<MoveTo>().MoveIn();
		
		SetCompetitorOutput();
	}
	
	public bool isPanning
	{
		get; private set;
	}
	
	// Enabling panning for both aerial and free movement view
	void LateUpdate()
	{
		if(mode == Mode.AerialFixed || mode == Mode.FreeMovement)
		{
			CheckForPanning();
		}
	}
	
	public void CheckForPanning()
	{
		// Button2D.externalTapHeld marks a press already taken; setting it below claims this press
		// for panning.
		if(!Button2D.externalTapHeld && Input.GetMouseButtonDown(0))
		{
			// Multiple fingers being touched on the screen will not pan the camera 
			if (Input.touchCount >= 2)
			{
				return;
			}

			selectedLookAtTarget = null;
			EnterpriseOutput.SetSelected(null);
			if(mode == Mode.AerialFixed) {
				// Carries the aerial focus point over so free view starts where the aerial view
				// was looking.
				freeViewLookatLocation.transform.position = aerialLookatLocation.transform.position;
			}
			SetViewMode(Mode.FreeMovement);
			
			selectedLookAtTarget=null;
			isPanning = true;
			Button2D.externalTapHeld = true;
			lastMouseClickLocation = Input.mousePosition;
	
			
			// Follow is off while dragging so it does not pull against the manual move; it comes
			// back on when the pan ends.
			mainCamera.GetComponent<CameraFollowSmooth>().enabled=false;
		}
	}
	
	void UpdatePinchZoom()
	{
		// If there are two touches on the device...
		if (Input.touchCount == 2)
		{
			// Store both touches.
			Touch touchZero = Input.GetTouch(0);
			Touch touchOne = Input.GetTouch(1);
			
			// Find the position in the previous frame of each touch.
			Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
			
			// Find the magnitude of the vector (the distance) between the touches in each frame.
			float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
			float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
			
			// Find the difference in the distances between each frame.
			float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
			
			// Spreading fingers from 100 to 150 pixels apart gives -50, lowering the factor by 5
			// and moving closer; the clamp below bounds it.
			zoomFactor += (deltaMagnitudeDiff/10);
		}
	}
	
	public void UpdateFreeMovementView()
	{
		if(Input.GetKeyDown(KeyCode.LeftArrow) || rotateLeftButton.IsTapped())
		{
			// Steps of 45 degrees, clamped below to -45..45, so the camera has three headings.
			targetCameraYRotationAngle += 45;
		}
		else if(Input.GetKeyDown(KeyCode.RightArrow) || rotateRightButton.IsTapped())
		{
			targetCameraYRotationAngle -= 45;
		}
		
		targetCameraYRotationAngle = Mathf.Clamp(targetCameraYRotationAngle, -45, 45);
		
		mainCamera.GetComponent<CameraFollowSmooth>().targetAngle = targetCameraYRotationAngle;
		
		if(!CapGameManager.instance || !CapGameManager.instance.genericOverlay.gameObject.activeSelf)
		{
			// Pausing the scroll wheel zoom while congratulations are presented to watch
			zoomFactor -= Input.GetAxis("Mouse ScrollWheel") * 200 * Time.deltaTime;
		}
		UpdatePinchZoom();
		
		if(Input.GetKey(KeyCode.UpArrow) || zoomInButton.IsHeld())
		{
			zoomFactor -= Time.deltaTime * 5;
		}
		else if(Input.GetKey(KeyCode.DownArrow) || zoomOutButton.IsHeld())
		{
			zoomFactor += Time.deltaTime * 5;
		}
		zoomFactor = Mathf.Clamp(zoomFactor,  MinZoomFactor,  MaxZoomFactor);
		
		if(selectedLookAtTarget != null)
		{
			// Keeps the look-at point 2 units above the selected object so free view follows it.
			freeViewLookatLocation.transform.position = selectedLookAtTarget.transform.position + new Vector3(0,2,0); // 2 Could be another adjustable var
		}

		// Panning the camera only when not pinch zooming (touch count must be < 2)
		if (isPanning && Input.GetMouseButton(0) && Input.touchCount < 2)
		{
			Button2D.externalTapHeld = true;
			Vector3 mousePos = Input.mousePosition;
			// Pan distance is scaled by the camera's distance, so the same drag moves farther when
			// zoomed out.
			float disToCam = AltaNix.Utilities.GetDistanceToPointOnXYPlane(mainCamera, mousePos);
			float scalar = disToCam * .9f;

			Vector3 newMousePos = mousePos - lastMouseClickLocation;
			// Dividing by screen width makes a full-width drag move scalar units.
			newMousePos /= Screen.width;

			Vector3 cameraForward = (freeViewLookatLocation.transform.position - mainCamera.transform.position);
			// Flattened so panning stays on the ground plane whatever the camera pitch.
			cameraForward.y = 0;
			cameraForward.Normalize();

			Vector3 forwardMovement = newMousePos.y * cameraForward;
			forwardMovement *= scalar;

			Vector3 cameraSide = Vector3.Cross(cameraForward, Vector3.up);
			cameraSide.Normalize();
			Vector3 sidewayMovement = newMousePos.x * cameraSide;
			sidewayMovement *= scalar;

			// now just apply both movements
			Vector3 totalMovement = -forwardMovement + sidewayMovement;
			Vector3 newTargetPosition = freeViewLookatLocation.transform.position;
			newTargetPosition += totalMovement;
			// apply clamps
			newTargetPosition.x = Mathf.Clamp(newTargetPosition.x, cameraClickRange.xMin, cameraClickRange.xMax);
			newTargetPosition.z = Mathf.Clamp(newTargetPosition.z, cameraClickRange.yMin, cameraClickRange.yMax);
			// Recomputed after clamping so the camera moves only as far as the look-at point did,
			// keeping their offset.
			totalMovement = newTargetPosition - freeViewLookatLocation.transform.position;
			// Moving both the camera and look at target -- don't need look at since we'll do manual rotation
			mainCamera.transform.position += totalMovement;
			freeViewLookatLocation.transform.position += totalMovement;
			// Then, do a rotation
			Quaternion wantedRotation = Quaternion.LookRotation(freeViewLookatLocation.transform.position - mainCamera.transform.position);
			// Slerping by deltaTime eases the rotation over several frames.
			mainCamera.transform.rotation = Quaternion.Slerp(mainCamera.transform.rotation, wantedRotation, Time.deltaTime);

			// Save the last mouse click location
			lastMouseClickLocation = Input.mousePosition;
		}
		else
		{
			// Any frame without a held single-touch pan ends panning and hands the camera back to
			// follow.
			isPanning = false;
			
			mainCamera.GetComponent<CameraFollowSmooth>().enabled=true;
		}
		mainCamera.GetComponent<CameraFollowSmooth>().distanceFromTarget = startingDistance * zoomFactor;
		mainCamera.GetComponent<CameraFollowSmooth>().heightFromTarget = startingHeight * zoomFactor;
		
		SetCompetitorOutput();
	}
	
	public void ToggleViewMode()
	{
		// From FreeMovement, 3 is External; if unsupported it becomes 4 and wraps to 0, Overview.
		// From Overview, 1 is AerialFixed; if unsupported it becomes 2.
		int currMode = (int)mode+1;
		if(!supportsExternalViewManager && currMode == (int)Mode.ExternalViewManager)
		{
			currMode++;
		}
		if(!supportsAerialFixedMode && currMode == (int)Mode.AerialFixed)
		{
			currMode++;
		}
		currMode %= System.Enum.GetNames(typeof(Mode)).Length;
		
		SetViewMode((Mode)currMode);
	}
	
	public void SetViewMode(Mode targetMode)
	{
		if(targetMode == Mode.Overview)
		{
			ShowOverviewView();
		}
		else if(targetMode == Mode.AerialFixed)
		{
			ShowAerialFixedView();
		}
		else if(targetMode == Mode.FreeMovement)
		{
			ShowFreeMovementView();
		}
		else
		{
			SetExternalViewMode();
		}
		// kind of sloppy, but ensuring line (competitor) shows up at the right location after switching wall view modes
		CompetitorOutput co = GameObject.FindObjectOfType<CompetitorOutput>();
		if(co)
			co.ResetTicker();
	}
	
	void SetExternalViewMode()
	{
		mode = Mode.ExternalViewManager;
		
		if(inGameUI)
			inGameUI.SetActive(true);
			
		if(overviewUI)
			overviewUI.SetActive(false);
			
		SetAchivementTopMiddle();
		CivilianManager.ShowAllCivilians();
	}
	
	void ShowOverviewView()
	{
		mode = Mode.Overview;
		
		if(inGameUI)
			inGameUI.SetActive(false);
			
		if(overviewUI)
			overviewUI.SetActive(true);
			
		SetOverviewView();
		SetAchievementLowerLeft();
		
		if(hideCiviliansInOverview)
		CivilianManager.HideAllCivilians(true);
	else
		CivilianManager.ShowAllCivilians();
	}
	
	void ShowAerialFixedView()
	{
		mode = Mode.AerialFixed;
		
		if(inGameUI)
			inGameUI.SetActive(true);
		
		if(overviewUI)
			overviewUI.SetActive(false);

		
		SetAerialFixedView();
		
		SetAchivementTopMiddle();
		
		CivilianManager.ShowAllCivilians();
	}
	
	void ShowFreeMovementView()
	{
		mode = Mode.FreeMovement;
		
		if(inGameUI)
			inGameUI.SetActive(true);
		if(overviewUI)
			overviewUI.SetActive(false);
		SetFreeMovementView();
		
		SetAchivementTopMiddle();
		
		CivilianManager.ShowAllCivilians();
	}
	
	void SetAerialFixedView()
	{
		mainCamera.GetComponent<MoveTo>().enabled=     true;
		mainCamera.GetComponent<LookAt>().enabled=     true;
		mainCamera.GetComponent<LerpAngle>().enabled = true;
		mainCamera.GetComponent<CameraFollowSmooth>().enabled=false;
		UpdateAerialFixedView();
	}

	void SetFreeMovementView()
	{
		mainCamera.GetComponent<MoveTo>().enabled=     	false;
		mainCamera.GetComponent<LookAt>().enabled=     	false;
		mainCamera.GetComponent<LerpAngle>().enabled = 	false;
		mainCamera.GetComponent<CameraFollowSmooth>().enabled=true;
		UpdateFreeMovementView();
	}
	
	void SetOverviewView()
	{
		mainCamera.GetComponent<MoveTo>().moveToTargetPosition = overviewCameraLocation.transform.position;
		mainCamera.GetComponent<LerpAngle>().enabled = false;
		
		mainCamera.GetComponent<LookAt>().enabled = true;
		
		mainCamera.GetComponent<LookAt>().target = overviewLookatLocation.transform;
		
		
		mainCamera.GetComponent<MoveTo>().enabled = true;
		mainCamera.GetComponent<MoveTo>().MoveIn();
		
		mainCamera.GetComponent<CameraFollowSmooth>().enabled=false;
	}
	
	/// <summary>
	/// Lower as the game progresses: building level 0 gives 0.7 and level 5 gives 0; the enterprise
	/// term falls the same way, the smaller term wins, and the result is clamped to 0..1. Before
	/// CapGameManager loads it is 1, which puts the camera target at the aerial look-at point.
	/// </summary>
	float zoomInPercentage
	{
		get
		{
			if(CapGameManager.isLoaded)
			{
				float i = .7f - ((float)CapGameManager.highestBuildingLevel/5)*.7f;
				
				float k = .7f - ((float)CapGameManager.highestOperatingEnterpriseIndex/(CapGameManager.instance.enterpriseCount-3))*.7f;
				if(k < i)
					i = k;
				
				i  = Mathf.Clamp(i, 0f, 1f);
				
				return i;
			}
			else
				return 1f;
		}
	}
	
	void SetAchievementLowerLeft()
	{
		// Snaps the banner offscreen and sets both ends of its MoveTo path to the lower-left pair.
		instance.achievementIndicator.transform.position = achievementOffscreenLowerLeft;
		instance.achievementIndicator.GetComponent<MoveTo>().moveBackPosition = achievementOffscreenLowerLeft;
		instance.achievementIndicator.GetComponent<MoveTo>().moveToTargetPosition = achievementOnscreenLowerLeft;
	}
	
	void SetAchivementTopMiddle()
	{
		instance.achievementIndicator.transform.position = achievementOffscreenTop;
		instance.achievementIndicator.GetComponent<MoveTo>().moveBackPosition = achievementOffscreenTop;
		instance.achievementIndicator.GetComponent<MoveTo>().moveToTargetPosition = achievementOnscreenTop;
	}
	
	public static void ShowAchievementOverlay(string title, string description, Texture texture, float delay = 0)
	{
		// Runs the coroutine on the instance, so callers need no MonoBehaviour of their own.
		instance.StartCoroutine( instance.ShowAchievementOverlayThread(title, description, texture, delay) );
	}
	
	IEnumerator ShowAchievementOverlayThread(string title, string description, Texture texture, float delay)
	{
		yield return new WaitForSeconds(delay);
		// added this info her because there were problems with a Level-1 Investment Opportunity, since they can
		// be viewed without there being an in-game view...
		if(Time.timeSinceLevelLoad > 3)
		{
			achievementIndicator.gameObject.SetActive(true);
			achievementIndicator.GetComponent<MoveTo>().MoveIn(5.0f);
			
			// Children are expected in order: title text, description text, then the icon
			// renderer.
			achievementIndicator.transform.GetChild(0).GetComponent<TextMesh>().text = title;
			achievementIndicator.transform.GetChild(1).GetComponent<TextMesh>().text = description;
			achievementIndicator.transform.GetChild(2).GetComponent<Renderer>().material.mainTexture = texture;
		}
	}
	
	/// <summary>
	/// Changes UI without changing mode, and keeps overviewUI off.
	/// </summary>
	public void TurnOnAllInGameOverlays()
	{
		if(inGameUI)
			inGameUI.SetActive(true);
		if(overviewUI)
			overviewUI.SetActive(false);
		if(gameTopHeader)
			gameTopHeader.SetActive(true);
	}
	
	public void TurnOffAllInGameOverlays()
	{
		if(inGameUI)
			inGameUI.SetActive(false);
		if(overviewUI)
			overviewUI.SetActive(false);
		if(gameTopHeader)
			gameTopHeader.SetActive(false);
	}
}
