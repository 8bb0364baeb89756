/*
 * Tints this object's material at start with a random color whose RGB components form a
 * unit-length vector.
 */
using UnityEngine;

public class ColorRandomizer : MonoBehaviour {
	void Start()
	{
		Vector3 randomPoint = new Vector3(Random.Range(0.25f,1.001f),Random.Range(0.25f,1.001f),Random.Range(0.25f,1.001f));
		randomPoint = randomPoint.normalized;
		GetComponent<Renderer>().material.color = new Color(randomPoint.x,randomPoint.y,randomPoint.z);
	}
}
