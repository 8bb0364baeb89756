/*
 * Starts the speed-hack and obscured-value detectors when the component starts. Once either
 * reports cheating, every frame it deletes all saved PlayerPrefs and shows the cheater overlay.
 */
using UnityEngine;

using CodeStage.AntiCheat.Detectors;

public class CheatDetection : MonoBehaviour {
	/// <summary>
	/// An ObscuredBool, so the flag is not held as a plain bool in memory.
	/// </summary>
	CodeStage.AntiCheat.ObscuredTypes.ObscuredBool isCheatDetected;
	public GameObject cheaterOverlay;
	// Use this for initialization
	void Start () {
		SpeedHackDetector.StartDetection(OnCheaterDetected);
		ObscuredCheatingDetector.StartDetection(OnCheaterDetected);
	}

	void OnCheaterDetected()
	{
		isCheatDetected = true;
	}

	// Update is called once per frame
	void Update () {
		if (isCheatDetected) {
			PlayerPrefs.DeleteAll();
			cheaterOverlay.SetActive (true);
		}
	}
}
