/*
 * Copies the chosen axes of a target's position, plus an offset, onto this object each frame, and
 * can also copy the target's rotation. Axes that aren't followed keep their current values. For
 * example, with only followX set, offset.x 2 and target x 5, x becomes 7.
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour {
	#region Public members
	public GameObject target;
	public bool followCamera;
	public bool followX = true;
	public bool followY;
	public bool followZ;
	public Vector3 offset = new Vector3(0f,0f,0f);
	public bool alignToTarget;
	#endregion
	
	#region Monobehavior functions
	void Start () {
	
	}

	void Update () 
	{
		if(followCamera)
		{
			if(Camera.main==null)
			{
				return;	
			}
			// The target is reassigned every frame, so a change of main camera is picked up. With
			// no main camera, the whole update is skipped.
			target=Camera.main.gameObject;
		}

		if(target)
		{			
			Vector3 pos = transform.position;	
			if(followX)
			{
			   	pos.x = target.transform.position.x + offset.x;
			}

			if(followY)
			{
			   	pos.y = target.transform.position.y + offset.y;
			}
			
			if(followZ)
			{
			   	pos.z = target.transform.position.z + offset.z;
			}
	    	transform.position = pos;
			
	    	if(alignToTarget)
	    	{
	    		transform.eulerAngles=target.transform.eulerAngles;
	    	}
	    }
	}
	#endregion
}
