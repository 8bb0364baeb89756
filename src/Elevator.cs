/*
 * Swings a rigidbody around its Start position, using a sine wave on x and cosine waves on y and
 * z.
 */
using UnityEngine;

public class Elevator : MonoBehaviour {
	private Vector3 startPosition;
	public Vector3 motionRange = new Vector3(0.0f, 10.0f, 0.0f);
	public Vector3 cycleRate = new Vector3(1.0f, 1.0f, 1.0f);
	
	public float cycleOffset;

	// Use this for initialization
	void Start () {
		startPosition = transform.position;

	}
	
	void FixedUpdate() {
		// With motionRange.y 10 and cycleRate.y 1, y moves between +10 and -10 every 2π seconds
		// and starts at +10 when cycleOffset is 0.
		GetComponent<Rigidbody>().MovePosition( startPosition + new Vector3(motionRange.x * Mathf.Sin( Time.time * cycleRate.x + cycleOffset),
                                                         motionRange.y * Mathf.Cos( Time.time * cycleRate.y + cycleOffset),
                                                         motionRange.z * Mathf.Cos( Time.time * cycleRate.z + cycleOffset)));
		
	}
}
