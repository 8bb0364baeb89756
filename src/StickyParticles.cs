/*
 * Turns particle collisions into stickers. Each handled collision takes an object from a named
 * scene pool, places it just off the hit surface, can turn it to face into the surface, randomizes
 * its size and parents it to the hit collider. A coroutine fades emission out over time;
 * EnableEmissionAtRate can cut that short while setting a new rate and speed from the values
 * cached in Awake.
 */
using UnityEngine;
using System.Collections;

public class StickyParticles : MonoBehaviour
{
	public string stickerPoolName;

	/// <summary>
	/// Distance along the surface normal by which each sticker is pushed out from the hit point.
	/// </summary>
	public float moveOutFactor = 0.01f;//---Stickers that are just at the "default level" can appear to be in the parent object
	public bool alignToNormal = true;
	public bool scaleEvenly = false;

	/// <summary>
	/// Starting buffer for collision events; OnParticleCollision replaces it with a larger one when
	/// the system needs more room.
	/// </summary>
	private ParticleCollisionEvent[] collisionEvents = new ParticleCollisionEvent[16];
	private GameObjectPool stickerPool;

	/// <summary>
	/// Checked by ReduceEmissionsOverTime and by the coroutine, so only one reduction runs at a
	/// time.
	/// </summary>
	public bool isReducing = false;
	private bool stopReducingEmission = false;
	private float startingEmissionRate;
	private float startingSpeed;

	private void Awake()
	{
		// Full-rate values; EnableEmissionAtRate scales from these, not from the current and
		// possibly reduced ones.
		startingEmissionRate = GetComponent<ParticleSystem>().emissionRate;
		startingSpeed = GetComponent<ParticleSystem>().startSpeed;

		GameObject stickerPoolObject = GameObject.Find(stickerPoolName);
		if (stickerPoolObject)
		{
			stickerPool = stickerPoolObject.GetComponent<GameObjectPool>();
		}

		if (stickerPool == null)
		{
			Debug.Log("=====> ERROR: StickyParticles could not find source object pool named '" + stickerPoolName + "' in scene: " + Application.loadedLevelName + " <=====\n");
			// Without a pool the component switches itself off; OnParticleCollision also checks
			// for the missing pool.
			enabled = false;
		}
	}

	public void ReduceEmissionsOverTime(float interval)
	{
		if (!isReducing)
			StartCoroutine(ReduceEmissionsCoroutine(interval));
	}

	private IEnumerator ReduceEmissionsCoroutine(float interval)
	{
		if (isReducing)
			yield break;

		isReducing = true;
		// EnableEmissionAtRate sets stopReducingEmission to end the loop early; the system it
		// restarted then keeps playing.
		stopReducingEmission = false;
		// Linear ramp: a starting rate of 50 with interval 5 drops 10 per second, which is 0.2 per
		// 0.02 s fixed step. It reaches 1 after about 4.9 s, and then the system is stopped.
		float reductionRate = startingEmissionRate / interval;
		while (!stopReducingEmission && GetComponent<ParticleSystem>().emissionRate > 1.0f)
		{
			GetComponent<ParticleSystem>().emissionRate -= (reductionRate * Time.fixedDeltaTime);
			yield return new WaitForFixedUpdate();
		}

		if (!stopReducingEmission)
			GetComponent<ParticleSystem>().Stop();
		isReducing = false;
	}

	public void EnableEmissionAtRate(float fractionOfFullRate)
	{
		// Only the upper bound is clamped: 1.5 becomes full rate, and 0.5 gives half the starting
		// rate and half the starting speed.
		float rate = Mathf.Min(fractionOfFullRate, 1.0f);
		stopReducingEmission = true;

		GetComponent<ParticleSystem>().emissionRate = startingEmissionRate * rate;
		GetComponent<ParticleSystem>().startSpeed = startingSpeed * rate;
		GetComponent<ParticleSystem>().Play();
	}

	void OnParticleCollision(GameObject targetCollider)
	{
		ParticleSystem myParticleSystem = GetComponent<ParticleSystem>();
		// The buffer only ever grows and is reused across calls.
		int safeLength = myParticleSystem.GetSafeCollisionEventSize();
		if (collisionEvents.Length < safeLength)
			collisionEvents = new ParticleCollisionEvent[safeLength];

		if (stickerPool == null)
		{
			Debug.LogError("StickyParticle OnParticleCollision() does not have a sticker pool!");
			return;
		}

		int numCollisionEvents = myParticleSystem.GetCollisionEvents(targetCollider, collisionEvents);
		// Steps by two, so only events 0, 2, 4 and so on make stickers; five events give three
		// stickers.
		for (int i = 0; i < numCollisionEvents; i += 2)
		{
			var pos = collisionEvents[i].intersection;
			pos += collisionEvents[i].normal * moveOutFactor;

			GameObject go = stickerPool.GetNextObject();
			go.transform.position = pos;

			if (alignToNormal)
				go.transform.forward = -collisionEvents[i].normal;

			// Each axis is drawn from half to double the pooled object's current scale; Z keeps
			// its value.
			float randomXScale = Random.Range(go.transform.localScale.x / 2, go.transform.localScale.x * 2);
			float randomYScale = Random.Range(go.transform.localScale.y / 2, go.transform.localScale.y * 2);
			if (scaleEvenly == true)
				randomYScale = randomXScale;

			go.transform.localScale = new Vector3(randomXScale, randomYScale, go.transform.localScale.z);
			// Parenting comes after world placement, so the sticker keeps its world pose and then
			// moves with the object it hit.
			go.transform.parent = collisionEvents[i].collider.transform;
		}
	}
}
