/*
 * Plays the AudioSource once, as soon as frameCount exceeds frameDelay; with the default of 1 that
 * happens on the third Update.
 */
using UnityEngine;

public class PlayAudioOnVisible : MonoBehaviour
{	
	public int frameDelay = 1;

	private bool hasAudioPlayed;
	private int frameCount;

	// Update is called once per frame
	private void Update()
	{
		if (!hasAudioPlayed && frameCount > frameDelay)
		{
			hasAudioPlayed = true;
			GetComponent<AudioSource>().Play();
		}
		frameCount++;
	}
}
