using UnityEngine;
using AltaNix;

public class Projectile : MonoBehaviour
{
    public float buildingDamageMultiplier; // how much damage it does to towers versus people
    public GameObject owner;

    public double damageAmount;

    public bool aimAlongPath = true;
    
    public ParticleSystem contactParticles;     // The original particle system prefab.
    private ParticleSystem contactParticlesInstance;    // The instantiated version of the previous, parented to the projectile.



    private float fireTime;
    private Vector3 startingScale = Vector3.zero;

    public static int playerProjectileLayer
    {
        get { return LayerMask.NameToLayer("PlayerProjectile"); }
    }

    public static int enemyProjectileLayer
    {
        get { return LayerMask.NameToLayer("EnemyProjectile"); }
    }

    //-------------------------------------------------------------------------
    private void Start()
    {
        startingScale = transform.localScale;
        ResetParticles();
    }

    //-------------------------------------------------------------------------
    private void OnEnable()
    {
        // Zero means Start has not run yet; scale is restored on reuse after the first activation.
        if (startingScale != Vector3.zero)
        {
            transform.localScale = startingScale;
        }
        ResetParticles();

        fireTime = Time.time;
        if (CapGameManager.instance && CapGameManager.instance.showDebug) UnityEngine.Debug.Log("Projectile activated: " + name);
    }

    //-------------------------------------------------------------------------
    private void ResetParticles()
    {
        if (contactParticles)
        {
            if (contactParticlesInstance == null)
            {
                contactParticlesInstance = Instantiate(contactParticles);
            }

            contactParticlesInstance.transform.parent = transform;
            // Assigns a world position as a local one, so the offset depends on where the
            // projectile is when reset.
            contactParticlesInstance.transform.localPosition = transform.position;
        }
    }

    //-------------------------------------------------------------------------
    private void Update()
    {
        if (aimAlongPath && GetComponent<Rigidbody>().velocity != Vector3.zero)
        {
            transform.forward = GetComponent<Rigidbody>().velocity.normalized;
        }
    }

    void OnTriggerEnter(Collider otherCollider)
	{
        // Trigger contacts only count for enemy towers; solid collisions go through
        // HandleCollision unfiltered.
        if (otherCollider.tag != tag && otherCollider.gameObject.GetComponent<BattleTower>() != null)
        {
            HandleCollision(otherCollider);
        }
    }

	//-------------------------------------------------------------------------
	private void OnCollisionEnter(Collision collision)
	{
        HandleCollision(collision.collider);
	}

	//-------------------------------------------------------------------------
    private void HandleCollision(Collider otherCollider)
    {
        // Don't detect collisions with the object that fired it.
        if (otherCollider.gameObject == owner)
            return;

        // Also ignores colliders on child objects of the owner sharing its rigidbody.
        if (otherCollider.attachedRigidbody && otherCollider.attachedRigidbody.gameObject == owner)
            return;

        // Only projectiles from the other side take this path; it depends on names containing
        // "arrow".
        if (otherCollider.GetComponent<Projectile>() && otherCollider.tag != tag)
        {
            if (name.ToLower().Contains("arrow"))
            {
                // Kill arrows on contact with any other projectile, so explosions do not proceed up the arrow pile.
                gameObject.SetActive(false);
                return;
            }
            else if (otherCollider.name.ToLower().Contains("arrow"))
            {
                // Allow shield projectiles to boom on arrows. Other projectiles shouldn't be hitting arrows as they don't have collision with people.
                return;
            }
        }

        if (CapGameManager.instance && CapGameManager.instance.showDebug) UnityEngine.Debug.Log("Projectile '" + name + "' collision: " + otherCollider.name + " - lifetime: " + (Time.time - fireTime).ToString("#.##"));

        // Stopped and made kinematic before deactivation so pooled reuse starts without leftover
        // motion.
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().isKinematic = true;

        // Never damage things of the same type.
        if (otherCollider.gameObject.tag != tag)
        {
            // Try to hit people and towers, no bonus for people, some bonus for towers
            Soldier soldier = otherCollider.GetComponent<Soldier>();
            if (soldier)
            {
                soldier.ApplyDamage(damageAmount);

                if (!soldier.isPlayer)
                {
                    BattleManager.instance.lastTimeEnemyWasAttacked = Time.time;
                }
            }
            BattleTower tower = otherCollider.GetComponent<BattleTower>();
            if (tower)
            {
                if (!tower.isPlayer)
                {
                    BattleManager.instance.lastTimeEnemyWasAttacked = Time.time;
                }

                // A multiplier of zero or less means the projectile never damages towers, though
                // it still marks the enemy as attacked.
                if (buildingDamageMultiplier > 0.0f)
                {
                    tower.ApplyDamage(damageAmount * buildingDamageMultiplier);
                }
            }
        }
        
        // Particle effects for contact
        // All setup includes time in case the same instance is recycled.
        if (contactParticlesInstance)
        {
            // Detached from the projectile first so the effect keeps playing after the projectile
            // is deactivated.
            contactParticlesInstance.transform.parent = transform.parent;
            contactParticlesInstance.transform.position = transform.position;

            contactParticlesInstance.Stop();       // Stop and Clear flush the particles, so re-triggering works properly every time.
            contactParticlesInstance.Clear();
            contactParticlesInstance.time = 0.0f;
            contactParticlesInstance.Play();
        }
        // Deactivate projectile
        gameObject.SetActive(false);
    }
}
