/*
 * Waits for the AudioSource's starting clip to finish, then switches to otherClip and plays it
 * looped or once. hasPlayed is static and shared by every instance, so instances created after the
 * first wait skip the wait.
 */
using UnityEngine;
using System.Collections;

public class PlayAudioAfter : MonoBehaviour
{
	public AudioClip otherClip;

	public bool loop = true;

	private static bool hasPlayed;
	private bool playNext;

	// Use this for initialization
	private IEnumerator Start()
	{
		if (!hasPlayed)
		{
			yield return new WaitForSeconds(GetComponent<AudioSource>().clip.length);
			hasPlayed = true;
		}
		playNext = true;
	}
	
	// Update is called once per frame
	private void Update()
	{
		if (playNext)
		{
			GetComponent<AudioSource>().clip = otherClip;
			if (loop)
			{
				GetComponent<AudioSource>().loop = true;
				GetComponent<AudioSource>().Play();
			}
			else
			{
				GetComponent<AudioSource>().PlayOneShot(otherClip);
			}
			playNext = false;
		}
	}
}
