/*
 * Test launcher that aims at a target and fires pooled projectiles along a ballistic arc every
 * fireDelay seconds. It reuses a fixed pool in round-robin order and turns each active projectile
 * along its velocity.
 */
using UnityEngine;
using AltaNix;

public class ProjectileTest : MonoBehaviour
{
    /// <summary>
    /// After 20 shots the first projectile is reused, even if it is still in flight.
    /// </summary>
    private const int poolSize = 20;

    public GameObject target;
    public GameObject projectilePrefab;

    public float projectileVelocity = 10.0f;
    public float fireDelay = 1.0f;
    private float lastFireTime;

    private GameObject[] projectilePool;
    private int poolIndex;


    private void Start()
    {
        projectilePool = new GameObject[poolSize];
        for (int i = 0; i < poolSize; i++)
        {
            projectilePool[i] = Instantiate(projectilePrefab);
            // Ignoring the launcher's collider keeps projectiles from hitting it as they spawn.
            // Deactivating a projectile drops this, so FireProjectile ignores it again.
            Physics.IgnoreCollision(projectilePool[i].GetComponent<Collider>(), GetComponent<Collider>());
            projectilePool[i].gameObject.SetActive(false);
        }
    }

    private void FixedUpdate()
    {
        transform.LookAt(target.transform);

        // lastFireTime starts at 0, so with fireDelay 1 the first shot comes after one second,
        // then about once per second, checked on fixed steps.
        if (Time.time > lastFireTime + fireDelay)
        {
            FireProjectile();
            
            lastFireTime = Time.time;
        }

        foreach (GameObject proj in projectilePool)
        {
            if (proj.activeSelf)
            {
                // Only turns projectiles moving faster than sqrt(10), about 3.16 units per second.
                if (proj.GetComponent<Rigidbody>().velocity.sqrMagnitude > 10.0f)
                {
                    proj.transform.forward = proj.GetComponent<Rigidbody>().velocity;
                }
            }
        }
    }

    private void FireProjectile()
    {
        projectilePool[poolIndex].GetComponent<Rigidbody>().velocity = Vector3.zero;
        projectilePool[poolIndex].GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

        projectilePool[poolIndex].transform.position = transform.position;

        projectilePool[poolIndex].transform.eulerAngles = Vector3.zero;
        // LookAt sets the full rotation toward the target; only the pitch is then replaced.
        projectilePool[poolIndex].transform.LookAt(target.transform.position);
        
        projectilePool[poolIndex].GetComponent<Rigidbody>().velocity = Vector3.zero;
        projectilePool[poolIndex].GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        
        float angle = Utilities.CalculateProjectileFiringAngle(projectileVelocity, projectilePool[poolIndex].transform.position, target.transform.position);

        UnityEngine.Debug.Log(string.Empty + Time.time + " - ANGLE: " + angle);

        Vector3 euler = projectilePool[poolIndex].transform.eulerAngles;
        // Negative x pitches the nose up, so an angle of 30 becomes -30 and raises it 30 degrees.
        euler.x = -angle;                       // offset turned to ballistic trajectory.
        projectilePool[poolIndex].transform.eulerAngles = euler;

        projectilePool[poolIndex].GetComponent<Rigidbody>().velocity = projectilePool[poolIndex].transform.forward * projectileVelocity;

        projectilePool[poolIndex].gameObject.SetActive(true);
        Physics.IgnoreCollision(projectilePool[poolIndex].GetComponent<Collider>(), GetComponent<Collider>());
        poolIndex++;

        // Wraps the index from 19 back to 0.
        poolIndex %= poolSize;
    }
}
