/*
 * Spawns a set number of pedestrians from random prefabs, lines them up across a rectangular area,
 * and at a fixed interval keeps them inside it. A static list of all managers and a shared
 * hide-all flag let every crowd be hidden or shown at once. Each crowd is also hidden when the
 * frame rate falls below 20 and shown again above 30, unless it was hidden on request.
 */
using UnityEngine;
using System.Collections.Generic;

public class CivilianManager : MonoBehaviour {

	public int civilianCount = 50;
	public GameObject[] civilianPrefabs;
	public float startingY;
	public float xMin = -10;
	public float xMax = 10;
	public float zMin = -10;
	public float zMax = 10;
	public float startingZ = 7.66f;
	public float civilianUpdateInterval = 1f;

	List<Civilian> civilianList;

	bool isHiding = false;
	/// <summary>
	/// Shared by every manager; while set, Update does nothing and ShowCivilians leaves the crowd
	/// hidden.
	/// </summary>
	static bool isHidingAll = false;

	static CivilianManager[] managers;

	// Use this for initialization
	void Start () {
		// Each manager refreshes this shared list in its own Start, so HideAllCivilians only
		// reaches managers that exist by then.
		managers = (CivilianManager[]) FindObjectsOfType(typeof(CivilianManager));

		civilianList = new List<Civilian>();
		GameObject container = new GameObject("CivilianContainer");
		container.transform.position = Vector3.zero;
		for(int i = 0; i < civilianCount; i++) {
			GameObject newCivilian = Instantiate(civilianPrefabs[Random.Range(0,civilianPrefabs.Length)]) as GameObject;
			newCivilian.transform.parent = container.transform;
			civilianList.Add(newCivilian.GetComponent<Civilian>());
		}
		DistributeCivilians();
	}

	void DistributeCivilians() {
		for (int i = 0; i < civilianList.Count; i++) {
			// Spreads them evenly along x at startingZ: with -10 to 10 and 50 pedestrians the
			// spacing is 0.4, from -10 up to 9.6.
			civilianList[i].transform.position = new Vector3(xMin + (i * (xMax - xMin) / civilianCount), startingY, startingZ);
			Vector3 euler = civilianList[i].transform.eulerAngles;
			euler.y = Random.Range(0,360);
			civilianList[i].transform.eulerAngles = euler;
		}
	}

	public void SetBoundaries(float xMin, float xMax, float zMin, float zMax) {
		// Redistribution runs only when a bound actually changes.
		if (xMax == this.xMax && xMin == this.xMin && zMax == this.zMax && zMin == this.zMin) { 
			return;
		}
		this.xMin = xMin;
		this.xMax = xMax;
		this.zMin = zMin;
		this.zMax = zMax;
		DistributeCivilians();
	}

	public void HideCivilians(bool doInstantly = true) {
		isHiding = true;
		foreach(Civilian civilian in civilianList) {
			if (doInstantly) {
				civilian.gameObject.SetActive(false);
			}
			else {
				civilian.GoHide();
			}
		}
	}

	public void ShowCivilians() {
		isHiding = false;
		// Stays hidden while a hide-all or a low frame rate is in effect.
		if (!isHiddenForPerformance && !isHidingAll) {
			foreach(Civilian civilian in civilianList) {
				civilian.gameObject.SetActive(true);
				civilian.StopHiding();
			}
		}
	}

	public static void HideAllCivilians(bool doInstantly = true) {
		if (!isHidingAll) {
			isHidingAll = true;
			foreach(CivilianManager manager in managers) {
				manager.HideCivilians(doInstantly);
			}
		}
	}

	public static void ShowAllCivilians() {
		if (isHidingAll) {
			isHidingAll = false;
			foreach(CivilianManager manager in managers) {
				manager.ShowCivilians();
			}
		}
	}

	float lastUpdateTime = 0;
	bool isHiddenForPerformance = false;
	void Update () {
		if (isHidingAll) {
			return;
		}
		if (Time.time < lastUpdateTime + civilianUpdateInterval) {
			return;
		}

		float fpsToMaintain = 20f;
		if (FpsCounter.fps < fpsToMaintain) {
			isHiddenForPerformance = true;
			HideCivilians();
			// A low frame rate is not a request to hide, so the flag is cleared and the crowd can
			// be shown again once the frame rate recovers.
			isHiding = false;
		}
		else if (isHiddenForPerformance && FpsCounter.fps > fpsToMaintain + 10) {
			if (!isHidingAll && !isHiding) {
				isHiddenForPerformance = false;
				ShowCivilians();
			}
		}

		lastUpdateTime = Time.time;

		foreach(Civilian civilian in civilianList) {
			if (civilian == null) {
				Debug.LogError("SHOULD NEVER BE HERE");
				return;
			}
			Vector3 position = civilian.transform.position;
			Vector3 euler = civilian.transform.eulerAngles;

			//Out of range
			if (position.x < xMin) {
				position.x = xMin;
				euler.y = 90;
			}
			else if (position.x > xMax) {
				position.x = xMax;
				euler.y = -90;
			}
			else if (position.z < zMin) {
				position.z = zMin;
				euler.y = 0;
			}
			else if (position.z > zMax) {
				position.z = zMax;
				euler.y = 180;
			}

			// A pedestrian that has fallen below -10 is put back at startingY.
			if (position.y < -10) {
				position.y = startingY;
			}
			civilian.transform.eulerAngles = euler;
			civilian.transform.position = position;
		}
	}
}
