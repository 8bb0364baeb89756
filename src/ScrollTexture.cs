/*
 * Scrolls the main texture of this object's renderer at scrollSpeed units per second. Frame time
 * is batched, and the offset is written to the material at most once per updateInterval seconds.
 */
using UnityEngine;

public class ScrollTexture : MonoBehaviour
{

	public Vector2 scrollSpeed;
	Vector2 currentOffset;
	float totalUpdateDelta;
	float updateInterval = 0.05f;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		totalUpdateDelta += Time.deltaTime;
		if (totalUpdateDelta >= updateInterval) {
			currentOffset += scrollSpeed * totalUpdateDelta;
			// Keeps each component within (-1, 1), e.g. an x of 1.3 becomes 0.3.
			currentOffset.x = currentOffset.x % 1.0f;
			currentOffset.y = currentOffset.y % 1.0f;
			GetComponent<Renderer>().material.SetTextureOffset("_MainTex", currentOffset);
			totalUpdateDelta = 0;
		}
	}
}
