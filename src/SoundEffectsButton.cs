/*
 * Plays clips from audioClipArray in turn on this object's AudioSource when the sibling Button2D
 * is tapped, and optionally at start or on enable. The rotation index is static, so every instance
 * shares one place in the sequence.
 */
using UnityEngine;

public class SoundEffectsButton : MonoBehaviour
{
	Button2D button;
	
	public AudioClip[] audioClipArray;
	public bool loop;
	
	public bool playAtStart = false;
	public bool randomizePlayAtStart = false;
	
	public bool playOnEnable = false;

	static int index = 0;
	
	void Start()
	{
		button = GetComponent<Button2D>();
		
		if (randomizePlayAtStart)
		{
			// Starts the shared sequence at a random clip, falling back to 0 if that entry is
			// null.
			index = Random.Range(0, audioClipArray.Length);
			if (audioClipArray[index] == null)
			{
				index = 0;
			}
		}
		
		if (playAtStart)
		{
			PlayNextClip(true);
		}
	}

	void OnEnable()
	{
		if (playOnEnable)
		{
			PlayNextClip(true);
		}
	}

    void PlayNextClip(bool skipEmpty)
	{
		GetComponent<AudioSource>().loop = loop;
		GetComponent<AudioSource>().clip = audioClipArray[index % audioClipArray.Length];
		GetComponent<AudioSource>().Play();
		index++;
		// When a null entry was chosen, it moves on to the next clip once; taps pass false and do
		// not skip.
		if ( skipEmpty && GetComponent<AudioSource>().clip == null)
		{
			PlayNextClip(false);
		}
	}
	
	void Update()
	{
		if (button && button.IsTapped())
		{
			PlayNextClip(false);
		}
	}
}
