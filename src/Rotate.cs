/*
 * Spins the object each frame by rotationRate degrees per second, in world or local Euler angles,
 * and wraps each angle back toward the 0 to 360 range.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
	public Vector3 rotationRate;
	public bool useLocalEulers;

	private float elapsedTime;

	// Update is called once per frame
	private void Update()
	{
		var newRotation = transform.eulerAngles;
		if (useLocalEulers)
		{
			newRotation = transform.localEulerAngles;
		}
		newRotation += rotationRate*Time.deltaTime;
		
		ClampAngles(ref newRotation);
		
		if (useLocalEulers)
		{
			transform.localEulerAngles = newRotation;
		}
		else
		{
			transform.eulerAngles = newRotation;
		}
	}
	
	/// <summary>
	/// Adds or subtracts 360 once per axis, so -5 becomes 355 and 370 becomes 10.
	/// </summary>
	private void ClampAngles(ref Vector3 angles)
	{
		if (angles.x < 0)
		{
			angles.x += 360;
		}
		
		if (angles.y < 0)
		{
			angles.y += 360;
		}
		
		if (angles.z < 0)
		{
			angles.z += 360;
		}

		if (angles.x > 360)
		{
			angles.x -= 360;
		}

		if (angles.y > 360)
		{
			angles.y -= 360;
		}
		
		if (angles.z > 360)
		{
			angles.z -= 360;
		}
	}
}
