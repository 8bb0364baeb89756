/*
 * Spawns spawnCount copies of the given prefabs as children and scatters them at random inside a
 * box of x and z offsets around spawnCenter. Each frame it wraps any copy that leaves the box to
 * the opposite edge, so objects moving along a line recur. The static helpers act on every manager
 * found when the last one spawned, to recentre, move or shift them all at once. Prefabs are used
 * in turn, or in an order passed through Utilities.RandomizeArray.
 */
using UnityEngine;
using AltaNix;

public class PrefabSpawnManager : MonoBehaviour 
{
	public GameObject[] gameObjectArray;
	public int spawnCount;
	public float xMin;
	public float xMax;
	public float zMin;
	public float zMax;
	public Vector3 spawnCenter;
	public bool isSelectionOrderRandom;
	public bool spawnSequentiallyX;
	public bool rotateSpawns180;

	protected GameObject[] spawnedObjectsArray;
	private float[] relocateTime;
	private const float relocatePauseInterval = 3;
	
	/// <summary>
	/// Filled at the end of DoSpawn, so the static helpers do nothing until some manager has
	/// spawned.
	/// </summary>
	private static PrefabSpawnManager[] spawnManagerArray;	// all spawn managers
	
	// Changes spawn center of all spawn managers
	public static void UpdateCenters(Vector3 newCenter)
	{
		if (spawnManagerArray == null || spawnManagerArray.Length <= 0)
		{
			return;
		}
		
        foreach (PrefabSpawnManager spawnManager in spawnManagerArray)
        {
            spawnManager.spawnCenter = newCenter;
        }

	}
	
	public static void MoveAllTo(Vector3 position)
	{
		if (spawnManagerArray == null || spawnManagerArray.Length <= 0)
		{
			return;
		}
		
        foreach (PrefabSpawnManager spawnManager in spawnManagerArray)
        {
            spawnManager.MoveTo(position);
        }

	}

	public static void MoveAllOffset(Vector3 offset)
	{
		if (spawnManagerArray == null || spawnManagerArray.Length <= 0)
		{
			return;
		}
		
        foreach (PrefabSpawnManager spawnManager in spawnManagerArray)
        {
            spawnManager.MoveOffset(offset);
        }
	}
	
	
	protected void DoSpawn()
	{
		if (gameObjectArray == null || gameObjectArray.Length <= 0)
		{
			Debug.LogError("PrefabSpawnManager '" + name + "' has no game objects to spawn!");
			return;
		}
		
		spawnedObjectsArray = new GameObject[spawnCount];
		relocateTime = new float[spawnCount];
		
		// setup a random selection order
		int[] objectSelectIndex = new int[spawnCount];
		// Each prefab index is listed in turn before the list goes to RandomizeArray; with 3
		// prefabs and 5 spawns it starts as 0,1,2,0,1.
		if (isSelectionOrderRandom)
		{
			for (int i=0; i<objectSelectIndex.Length; i++)
			{
				objectSelectIndex[i] = i%gameObjectArray.Length;
			}
			
			Utilities.RandomizeArray(objectSelectIndex);
		}
		
		for (int i=0; i<spawnCount; i++)
		{
			int selectIndex = i%gameObjectArray.Length;
			if (isSelectionOrderRandom)
			{
				selectIndex = objectSelectIndex[i];
			}
			
			spawnedObjectsArray[i] = Instantiate(gameObjectArray[selectIndex]) as GameObject;
			
			spawnedObjectsArray[i].transform.parent = transform;
			
			// Height stays the prefab's own y. The x and z values are random offsets within the
			// box around spawnCenter.
			Vector3 position = new Vector3(spawnCenter.x + Random.Range(xMin, xMax), spawnedObjectsArray[i].transform.position.y, spawnCenter.z + Random.Range(zMin, zMax));
			
			// Evenly spaced x replaces the random value. With xMin -10, xMax 10 and 4 spawns, the
			// offsets are -10, -5, 0 and 5, so the last copy stays short of xMax.
			if (spawnSequentiallyX)
			{
				position.x = spawnCenter.x + xMin;
				position.x += (xMax-xMin)/spawnCount * i;
			}
			
			spawnedObjectsArray[i].transform.position = position;
			
			if (rotateSpawns180)
			{
				Vector3 eulers = spawnedObjectsArray[i].transform.eulerAngles;
				eulers.y += 180;
				spawnedObjectsArray[i].transform.eulerAngles = eulers;
			}
			
			relocateTime[i] = 0;
		}

		spawnManagerArray = FindObjectsOfType<PrefabSpawnManager>();
	}

	// Use this for initialization
	private void Start ()
	{
		DoSpawn();
	}

	// move all the game objects to a new location
	private void MoveTo(Vector3 position)
	{
		for (int i=0; i<spawnCount; i++)
		{
			if (spawnedObjectsArray[i])
			{
				// Keeps each object's offset from spawnCenter, so the group moves as a block;
				// spawnCenter itself is left unchanged.
				Vector3 offset = spawnedObjectsArray[i].transform.position - spawnCenter;
				spawnedObjectsArray[i].transform.position = position + offset;
			}
		}
	}
	
	private void MoveOffset(Vector3 offset)
	{
		for (int i=0; i<spawnCount; i++)
		{
			if (spawnedObjectsArray[i])
			{
				spawnedObjectsArray[i].transform.position += offset;
			}
		}
	}
	
	// Update is called once per frame
	private void Update ()
	{
		if (gameObjectArray == null || gameObjectArray.Length==0)
		{
			return;
		}

		for (int i=0; i<spawnCount; i++)
		{
			// Each axis wraps to the opposite edge of the box around the current spawnCenter. With
			// centre x 0 and a range of -10 to 10, x -10.2 becomes 10.
			Vector3 position = spawnedObjectsArray[i].transform.position;
			
			if (position.x < spawnCenter.x + xMin)
			{
				position.x = spawnCenter.x + xMax;
				relocateTime[i] = Time.time;
			} 
			else if (position.x > spawnCenter.x + xMax)
			{			
				position.x = spawnCenter.x + xMin;
				relocateTime[i] = Time.time;
			}
			
			if (position.z < spawnCenter.z + zMin)
			{
				position.z = spawnCenter.z + zMax;
				relocateTime[i] = Time.time;
			} 
			else if (position.z > spawnCenter.z + zMax)
			{
				position.z = spawnCenter.z + zMin;
				relocateTime[i] = Time.time;
			}
			
			spawnedObjectsArray[i].transform.position = position;
		}
	}
}
