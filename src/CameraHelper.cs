using UnityEngine;

/// <summary>
/// Aspect is width/height, so screens taller than wide give larger distances.
/// </summary>
public class CameraHelper : MonoBehaviour
{
	/// <summary>
	/// Returns the distance from the perspective camera to a plane that and that plane will be
	/// a plane(rectangle) that will be a scaled version of the length, fitting perfectly into 
	/// the screen, horizontally only, on the plane.
	/// </summary>
	/// <returns>The distance to fit length.</returns>
	/// <param name="fov">Fov.</param>
	/// <param name="length">Length.</param>
	public static float GetDistanceToFitLength( float fov, float length ) {
		//assume camera is 1x1
		float aspectRatio = (float)Screen.width / Screen.height;
		float halfFov = fov / 2;
		// Half-width over tan of half the FOV; fov 60 and length 10 give 5/tan30 ≈ 8.66, and
		// 8.66/1.78 ≈ 4.87 on a 16:9 screen.
		float distance = length / 2 / Mathf.Tan( halfFov * Mathf.Deg2Rad );
		
		float finalDistance = distance/aspectRatio;
		
		return finalDistance;
	}
}
