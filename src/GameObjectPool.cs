/*
 * A fixed-size ring of instances of a prefab. Awake sets it up from the inspector's poolSize. It
 * instantiates the objects up front as inactive children, each tagged with a PooledGameObject that
 * points back to this pool. GetNextObject hands out the slots in turn. It detaches the object from
 * the pool, resets its scale and activates it. After poolSize calls it hands out the first object
 * again, whatever state that object is in.
 */
using UnityEngine;

public class GameObjectPool : MonoBehaviour {
	#region Public members
	public GameObject	prefab;
	public int			poolSize;
	#endregion
	
	#region Properties
	public int index { get; private set; }
	public GameObject[] objectArray {get;	private set;}
	#endregion
	
	#region Private members
	private Vector3 startingScale;	
	private bool isInitialized = false;
	private bool addPooledGameObjectComponent = false;
	#endregion
	
	// Initialization
	void Awake() {
		Init(poolSize, true, true);
	}
	
	/// <summary>
	/// A size of zero returns before anything is set up, leaving objectArray null. After the first
	/// successful call, later calls are ignored, so Awake's arguments win.
	/// </summary>
	public void Init(int poolSize, bool preinstantiate=false, bool addPooledGameObjectComponent=false){
		if (poolSize == 0) 
		{
			return;
		}
			
		if(!isInitialized){
			isInitialized = true;
			this.poolSize = poolSize;
			this.addPooledGameObjectComponent = addPooledGameObjectComponent;
			objectArray = new GameObject[poolSize];
			if (preinstantiate) {
				for (int i = 0; i < objectArray.Length; ++i) {
					objectArray[i] = InstantiatePrefab(addPooledGameObjectComponent);	
				}
			}
		}
	}
	
	public GameObject GetNextObject(){
		int i = index % objectArray.Length;
		
		// index stays in [0, length). With size 3, successive calls return slots 0, 1, 2, 0.
		index++; index = index % objectArray.Length;
		
		if (objectArray[i] == null) {
			objectArray[i] = InstantiatePrefab(addPooledGameObjectComponent);
		}
		
		// Place into a world location
		objectArray[i].transform.parent = null;	
		objectArray[i].transform.localScale=startingScale;
		objectArray[i].SetActive(true);
		
		return objectArray[i];
	}
	
	private GameObject InstantiatePrefab(bool addPooledGameObjectComponent) 
	{
		GameObject go = (GameObject) Instantiate(prefab);
		
		if(addPooledGameObjectComponent){
	
			PooledGameObject pooledGO = go.AddComponent<PooledGameObject>();
			pooledGO.parentPool = this;
		}
		
		// New instances wait under the pool, inactive, until they are handed out.
		go.transform.parent = transform;
		go.SetActive(false);
		// This runs for every instance created, so startingScale is set before GetNextObject first
		// uses it.
		startingScale=prefab.transform.localScale;	
		return go;
	}	
}
