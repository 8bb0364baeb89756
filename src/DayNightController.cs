/*
 * Switches between day and night by setting the scene ambient light and enabling one of two
 * directional lights. isDay starts false, so the first toggle makes day.
 */
using UnityEngine;

public class DayNightController : MonoBehaviour {
	public Color dayAmbient;
	public Color nightAmbient;
	public Light dayDirectionalLight;
	public Light nightDirectionalLight;
	
	public bool isDay{get;private set;}
	public void MakeDay()
	{
		isDay = true;
		RenderSettings.ambientLight = dayAmbient;
		dayDirectionalLight.enabled = true;
		nightDirectionalLight.enabled = false;
	}
	public void MakeNight()
	{
		isDay = false;
		RenderSettings.ambientLight = nightAmbient;
		dayDirectionalLight.enabled = false;
		nightDirectionalLight.enabled = true;
	}
	public void ToggleDayNight(AudioClip audio = null)
	{
		if (isDay)
		{
			MakeNight();
		}
		else
		{
			MakeDay();
		}
		// The optional clip plays once at the world origin.
		if (audio)
		{
			AudioSource.PlayClipAtPoint(audio,Vector3.zero);
		}
	}
}
