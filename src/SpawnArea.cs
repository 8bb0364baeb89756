/*
 * Marks a trigger area as occupied while any Soldier is inside it or a soldier is mounted on it,
 * and places spawned objects at random points within it.
 */
using UnityEngine;


public class SpawnArea : MonoBehaviour {

    public enum Type
    {
        Ground,
        Archer,
        Wizard
    }

    public Type type = Type.Ground;
    
    public bool isAreaOccupied { get; private set; }
    public float lastSpawnTime = 0f;
    public GameObject lastSpawnedObject;
    public Soldier soldierMovingToArea;
    public Soldier mountedSoldier;

    public BattleTower containingTower = null;

    private bool isSoldierInArea = false;

    private void Start()
    {
        lastSpawnTime = float.MinValue;
        if (containingTower == null)
        {
            containingTower = transform.parent.GetComponent<BattleTower>();
        }
    }

    /// <summary>
    /// OnTriggerStay runs after FixedUpdate in each physics step, so this publishes the flag
    /// gathered during the previous step and resets it for the next one.
    /// </summary>
    private void FixedUpdate() {
        isAreaOccupied = isSoldierInArea;

        if (mountedSoldier != null) {
            isAreaOccupied = isSoldierInArea = true;
        }

        isSoldierInArea = false;

    }

    private void OnTriggerStay(Collider collider) {
        
        if (collider.GetComponent<Soldier>()) {
            isSoldierInArea = true;
        }
    }

    public bool SpawnInArea(GameObject spawnObject, bool doNotSpawnIfOccupied = false)
    {
        if (doNotSpawnIfOccupied && isAreaOccupied)
        {
            return false;
        }
        // The point is picked inside the collider's axis-aligned bounds, not its exact shape.
        Collider col = GetComponent<Collider>();
        Bounds b = col.bounds;
        Vector3 rndPosition = new Vector3(
            Random.Range(b.min.x, b.max.x),
            Random.Range(b.min.y, b.max.y),
            Random.Range(b.min.z, b.max.z));
        
        spawnObject.transform.position = rndPosition;

        Rigidbody rb = spawnObject.GetComponent<Rigidbody>();

        if(spawnObject.GetComponent<Rigidbody>())
        {
            rb.MovePosition(rndPosition);
            rb.velocity = Vector3.zero;
        }
        
        lastSpawnedObject = spawnObject;
        lastSpawnTime = Time.time;

        // Marked occupied at once, so another spawn with doNotSpawnIfOccupied is refused before
        // physics reports the new soldier.
        isSoldierInArea = isAreaOccupied = true;
        
        spawnObject.SetActive(true);

        // Warped after activation so the agent starts from the new point rather than from its old
        // position.
        if (spawnObject.GetComponent<NavMeshAgent>()){
            spawnObject.GetComponent<NavMeshAgent>().Warp(rndPosition);
        }

        return true;

        
    }
}
