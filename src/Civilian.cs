/*
 * Drives one wandering pedestrian with a small state machine of walking, idling, turning and
 * hiding, feeding the state into the animator's Speed parameter each frame. Collisions steer it: a
 * building site or another pedestrian showing an exclamation triggers a floating icon, meeting
 * another pedestrian makes it pause and then turn away, and other obstacles make it pick a new
 * heading. While hiding it runs faster and deactivates on its next non-ground collision until
 * StopHiding reactivates it.
 */
using UnityEngine;
using AltaNix;

public class Civilian : MonoBehaviour {

	public bool showDebug = false;

	protected Animator anim;						// a reference to the animator on the character
	AnimatorStateInfo currentBaseState;		// a reference to the current state of the animator, used for base layer
	AnimatorStateInfo layer2CurrentState;	// a reference to the current state of the animator, used for layer 2

	public enum State{Walking, Turning, Idle, Hiding};
	public State state = State.Walking;
	
	public float animSpeed = 1.5f;

	float stateUpdateDuration = 4f;
	float nextStateUpdateTime;
	
	protected float nextHeading = 90f;

	float talkingTimeAccumulator;

	static GameObject exclamationPrefab;
	GameObject exclamation;
	const float exclamationDuration = 10f;
	/// <summary>
	/// Starting at minus the duration keeps isExclamationActive false at startup, because Time.time
	/// begins at or above zero.
	/// </summary>
	float exclamationEndTime = -exclamationDuration;
	bool isExclamationActive {get{return Time.time <= exclamationEndTime;}}

	static GameObject shopperInfoTextPrefab;
	TextMesh debugInfoText;

	// Use this for initialization
	void Start () {
		if (shopperInfoTextPrefab == null) {
			shopperInfoTextPrefab = Resources.Load("SoldierInfoText") as GameObject;
		}
		debugInfoText = ((GameObject) Instantiate(shopperInfoTextPrefab)).GetComponent<TextMesh>();
		debugInfoText.transform.parent = transform;


		if (exclamationPrefab == null) {
			exclamationPrefab = Resources.Load("ShopperExclamation") as GameObject;
		}
		exclamation = Instantiate(exclamationPrefab, transform.position, Quaternion.identity) as GameObject;
		if (exclamation) {
			exclamation.transform.parent = transform;
			exclamation.SetActive(false);
		}

		anim = gameObject.GetComponent<Animator>();
		// Set Layer 1 to 1 for upperbody control
		if (anim.layerCount == 2)
			anim.SetLayerWeight (1, 1);
		
		// Set defaults
		anim.speed = animSpeed;
		if (state == State.Hiding) {
			// A pedestrian that starts out hiding plays its animation three times as fast.
			anim.speed = animSpeed * 3f;
		}
		Init();
	}

	protected virtual void Init(){}

	void Update () {
		if (isExclamationActive) {
			if (!exclamation.activeSelf) {
				exclamation.SetActive(true);
			}
			exclamation.transform.GetChild(0).LookAt(ViewManager.staticMainCamera.transform);
		}
		else if (exclamation.activeSelf) {
			exclamation.SetActive(false);
		}

		UpdateState ();
		ApplyState ();

		if (showDebug || (CapGameManager.instance && CapGameManager.instance.showDebug)) {
			debugInfoText.gameObject.SetActive(true);
			debugInfoText.transform.position = Utilities.TranslatePointBetweenCameras(transform.position + new Vector3(0, 2f,0), ViewManager.instance.mainCamera, ViewManager.instance.uiCamera);
			debugInfoText.transform.eulerAngles = Vector3.zero;
			debugInfoText.text = "" + state;
		}
		else {
			debugInfoText.gameObject.SetActive(false);
		}
	}

	void UpdateState() {
		if (state == State.Hiding) {
			return;
		}
		// Turning is left alone here; ApplyState ends a turn once the heading is reached.
		if (Time.time > nextStateUpdateTime && state != State.Turning){
			nextStateUpdateTime = Time.time + Random.Range(stateUpdateDuration / 2, stateUpdateDuration);
			State lastState = state;
			// A random pick: Hiding becomes Walking, and Walking after Walking becomes Turning, so
			// a walker always moves on to Turning or Idle.
			state = (State) Random.Range(0, System.Enum.GetNames(typeof(State)).Length);
			if (state == State.Hiding) {
				state = State.Walking;
			}
			if (lastState == State.Turning) {
				state = State.Walking;
			}
			if (lastState == State.Walking && state == State.Walking) {
				state = State.Turning;
			}
			if (state == State.Turning && lastState != State.Turning) {
				SetNewTurnDirection();
			}
		}
	}

	protected virtual void SetNewTurnDirection(float forceAngle = float.MinValue) {
		// float.MinValue marks that no angle was forced.
		if (forceAngle != float.MinValue) {
			nextHeading = forceAngle;
		}
		else {
			nextHeading = Random.Range(0, 360);
		}
		// A random heading of 0 to 359 becomes 360 to 719; ApplyState subtracts 360 again from
		// values above 360.
		if (nextHeading < 360) {
			nextHeading += 360;
		}
		state = State.Turning;
	}

	public void GoHide() {
		state = State.Hiding;
	}

	public void StopHiding() {
		gameObject.SetActive(true);
		if (state == State.Hiding) {
			state = State.Turning;
		}
	}

	void ApplyState() {
		switch(state) {
		case State.Idle:
			anim.SetFloat("Speed", 0);
			break;
		case State.Walking:
			anim.SetFloat("Speed", 1);
			break;
		case State.Turning:
			anim.SetFloat("Speed", 0);
			if (nextHeading < 0) {
				nextHeading += 360;
			}
			if (nextHeading > 360) {
				nextHeading -= 360;
			}
			Vector3 euler = transform.eulerAngles;
			// Closes 10% of the remaining angle each frame, so a 90-degree gap shrinks to 81 after
			// one frame; within half a degree the turn ends and walking resumes.
			euler.y = Mathf.LerpAngle(euler.y, nextHeading, .1f);
			transform.eulerAngles = euler;
			if (Mathf.Abs(Mathf.DeltaAngle(euler.y, nextHeading)) < .5f) {
				state = State.Walking;
			}
			break;
		case State.Hiding:
			// Speed 2 drives the animator's running motion while hiding.
			anim.SetFloat("Speed", 2);
			break;
		}
	}

	void DoExclamation(int enterpriseIndex) {
		if (CapGameManager.instance.enterprises[enterpriseIndex].quantity > 0) {
			DoExclamation(CapGameManager.instance.enterprises[enterpriseIndex].iconTexture);
		}
		else if (Competitor.targetCompetitorIndex == enterpriseIndex-1 && CapGameManager.instance.competitors[enterpriseIndex - 1] && CapGameManager.instance.competitors[enterpriseIndex - 1].iconMaterial) {
			DoExclamation(CapGameManager.instance.competitors[enterpriseIndex - 1].iconMaterial.mainTexture);
		}
	}
	void DoExclamation(Texture texture) {
		exclamation.transform.GetChild(0).GetComponent<Renderer>().material.mainTexture = texture;
		exclamationEndTime = Time.time + exclamationDuration;
	}
	

	void OnCollisionEnter(Collision collisionInfo) {
		HandleCollision(collisionInfo);
	}

	protected virtual void HandleCollision(Collision collisionInfo) {
		// Contact with the ground is ignored so walking does not count as a collision.
		if (collisionInfo.collider.tag == "Ground") {
			return;
		}
		if (state == State.Hiding) {
			gameObject.SetActive(false);
			return;
		}
		Transform parentTransform = collisionInfo.collider.transform.parent;
		Civilian colShopper = collisionInfo.collider.gameObject.GetComponent<Civilian>();

		if (parentTransform && parentTransform.name.Contains("BuildingSite")) {
			string enterpriseIndexString = parentTransform.name.Substring("BuildingSite".Length);
			// A parent named "BuildingSite3" gives enterprise index 2, because site numbers start
			// at 1.
			int enterpriseIndex = System.Convert.ToInt32(enterpriseIndexString) -1;
			DoExclamation(enterpriseIndex);
		}
		else if (colShopper) {
			if (colShopper.isExclamationActive) {
				// Copies the other pedestrian's active icon, so exclamations spread from person to
				// person.
				DoExclamation(colShopper.exclamation.transform.GetChild(0).GetComponent<Renderer>().material.mainTexture);
			}

			// Each collision with a pedestrian adds one frame's time: below 2 seconds this one
			// idles, from 2 to 3 it turns to face away, and after that it walks on.
			talkingTimeAccumulator += Time.deltaTime;
			if (talkingTimeAccumulator < 2f) {
				state = State.Idle;
			}
			else if (talkingTimeAccumulator < 3f) {
				Vector3 vectorToOtherCivilian = colShopper.transform.position - transform.position;
				vectorToOtherCivilian = -vectorToOtherCivilian;
				float angle = Utilities.GetAngle(new Vector3(0, 0, 1), vectorToOtherCivilian);
				SetNewTurnDirection(angle);
				state = State.Turning;
			}
			else {
				state = State.Walking;
			}
			return;
		}
		// Any other obstacle resets the talking time, so the next meeting starts its pause again.
		talkingTimeAccumulator = 0f;
		if (state != State.Turning) {
			if (state == State.Walking && Random.Range(0, 2) == 0) {
				state = State.Walking;
			}
			else {
				SetNewTurnDirection();
			}
		}
	}
}
