/*
 * Sends a NavMesh agent toward the goal's position once at start, then each frame passes the
 * squared desired speed to the animator's Speed parameter.
 */
using UnityEngine;

public class NavTest : MonoBehaviour {

	public Transform goal;

	private Animator animator;
	private NavMeshAgent agent;
	private float lastVelocity = 0.0f;


	void Start ()
	{
		animator = GetComponent<Animator>();
		agent = GetComponent<NavMeshAgent>();
		agent.destination = goal.position;
	}

	void Update () {
		if(animator) {
			float currentVelocity = Vector3.Distance (agent.desiredVelocity, Vector3.zero);
			// Moves a fraction deltaTime*2 of the gap each frame, about 0.067 at 30 fps.
			float interpVelocity = Mathf.Lerp (lastVelocity, currentVelocity, Time.deltaTime * 2.0f); 
			lastVelocity = interpVelocity;
			animator.SetFloat ("Speed",agent.desiredVelocity.sqrMagnitude);
		}
	}
}
