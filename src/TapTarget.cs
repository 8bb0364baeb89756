/*
 * A tappable target that falls, or floats upward, and spins until it is tapped or leaves the
 * screen, then respawns. Start records its scale, height and rotation and creates one reusable
 * explosion object. DoTapped starts a shrink with sound and the explosion, and FixedUpdate shrinks
 * the target to nothing. Reset then hides it, waits, and puts it back at its starting height with
 * a new or kept x.
 */
using UnityEngine;
using System.Collections;

public class TapTarget : MonoBehaviour {

	public GameObject explosionPrefab;
	public Vector2 spawnRange;
	public bool shouldRotate = true;
	public bool shouldFloat  = false;
	public bool spawnAtStart = false;
	public float force = 2;

	private GameObject explosion;
	private bool isShrinking;
	private Vector3 startingScale;
	private float startingY;
	private bool isResetting = false;
	
	private Vector3 startEulers;
	private float randomForce = 1;
	// Use this for initialization
	void Start () {
		startEulers = transform.eulerAngles;
		// Picked once per object: with force 2 the float speed stays between 1 and 2 for the
		// target's whole life.
		randomForce = Random.Range(force/2,force);
		startingScale = transform.localScale;
		startingY = transform.position.y;
		// There is one explosion per target; Reset hides it and each tap shows it again.
		explosion = (GameObject) GameObject.Instantiate(explosionPrefab); 
		// Gravity stays off until Reset finishes, so the target does not fall during the first
		// hidden wait.
		GetComponent<Rigidbody>().useGravity = false;
		StartCoroutine("Reset");
	
	}
	
	void FixedUpdate () 
	{
		if (shouldFloat) {
			GetComponent<Rigidbody>().velocity = new Vector3(0,randomForce,0);
			GetComponent<Rigidbody>().useGravity = false;
		}
		if (isShrinking) {
			// Loses a tenth of its starting scale per physics step, so it vanishes after about ten
			// steps and then resets.
			transform.localScale -= startingScale/10;
			if (transform.localScale.x < 0) 
			{
				transform.localScale = Vector3.zero;
				StartCoroutine("Reset");
			}
		} else if (shouldRotate) {	
			GetComponent<Rigidbody>().angularVelocity = new Vector3(0,0,-2);
		}
		// A falling target counts as gone below y 0, a floating one above y 0; it must also be
		// outside every camera's view.
		var isOffScreen = transform.position.y < 0;
		if (shouldFloat) isOffScreen = transform.position.y > 0;
		if(!GetComponent<Renderer>().isVisible && isOffScreen)
			StartCoroutine("Reset");
	}


	public void DoTapped ()
	{
		isShrinking = true;
		GetComponent<Rigidbody>().angularVelocity = new Vector3(0,60,0);
		gameObject.GetComponent<AudioSource>().Play();
		explosion.transform.position = transform.position;
		explosion.transform.parent = transform;
		explosion.SetActive(true);
		GetComponent<Rigidbody>().useGravity = false;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
	}

	IEnumerator Reset(){
		// A Reset already under way is left to finish alone.
		if (isResetting) yield break;
		isResetting = true;
		GetComponent<Renderer>().enabled = false;
		yield return new WaitForSeconds(Random.Range(1f,1f));
		GetComponent<Renderer>().enabled = true;
		// With spawnAtStart the current x is kept; otherwise x is drawn from spawnRange.x to
		// spawnRange.y.
		if (spawnAtStart) {
			transform.position = new Vector3(transform.position.x, startingY, transform.position.z);
		}else{
			transform.position = new Vector3(Random.Range(spawnRange.x, spawnRange.y), startingY, transform.position.z);
		}
		transform.localScale = startingScale;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		transform.eulerAngles = startEulers;
		explosion.SetActive(false);
		isShrinking = false;
		// In float mode, FixedUpdate turns gravity back off on its next step.
		GetComponent<Rigidbody>().useGravity = true;
		isResetting = false;
	}
}
