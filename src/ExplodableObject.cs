/*
 * Lets an object explode once. Explode plays a sound, swaps which objects are shown and frees the
 * constraints on child rigidbodies. It then sets a flag, and the next FixedUpdate applies the push
 * to rigidbodies within explosionRadius.
 */
using UnityEngine;

public class ExplodableObject : MonoBehaviour {
	public GameObject explosionPrefab;
	public float explosionForce;
	public float explosionRadius;
	public float upwardModifier;
	public bool removeChildContraints;
	public GameObject objectToDisable;
	public GameObject objectToActivate;

	public bool applyExplosionToOtherObjects;

	public AudioClip explosionSound;

	public bool hasExploded { get; private set; }

	// Use this for initialization
	void Start () {
		hasExploded = false;
		if (explosionPrefab) {
			// The field is replaced by a hidden child instance of the prefab, which Explode only
			// has to show.
			explosionPrefab = Instantiate(explosionPrefab) as GameObject;
			explosionPrefab.SetActive(false);
			explosionPrefab.transform.position = transform.position;
			explosionPrefab.transform.parent = transform;
		}
		
		if (objectToActivate) {
			objectToActivate.SetActive(false);
		}
	}
	
	private bool isExplosionForceNeeded;
	private Vector3 explosionLocation;
	
	void FixedUpdate() {
		if (isExplosionForceNeeded) {
			Collider[] colliders = Physics.OverlapSphere(explosionLocation, explosionRadius);
			foreach (Collider c in colliders) {
				// Unless applyExplosionToOtherObjects is set, only colliders under this object's
				// root transform are pushed.
				if (!applyExplosionToOtherObjects && c.transform.root != transform.root) {
					continue;
				}
				
				if (c.attachedRigidbody != null) {
					// Multiplying by mass gives heavy and light bodies the same acceleration at a
					// given distance.
					c.attachedRigidbody.AddExplosionForce(explosionForce * c.attachedRigidbody.mass, explosionLocation, explosionRadius);
				}
			}
			isExplosionForceNeeded = false;
		}	
	}

	public void Explode(Vector3 location) {
		if (hasExploded)
			return;
		
		hasExploded = true;
		
		if (explosionSound) {
			AudioSource.PlayClipAtPoint (explosionSound, location);
		}
		
		explosionLocation = location;
		
		if (explosionPrefab) {
			explosionPrefab.SetActive(true);
		}
		
		if (objectToDisable) {
			objectToDisable.SetActive (false);
		}
		
		if (objectToActivate) {
			objectToActivate.SetActive (true);
		}
		
		if (removeChildContraints) {
			for (int i=0;i<transform.childCount;i++) {
				if (transform.GetChild (i).GetComponent<Rigidbody>()) {
					transform.GetChild (i).GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
				}
			}
		}

		// The push waits for FixedUpdate, which clears this flag so the push is applied exactly
		// once.
		isExplosionForceNeeded = true;
	}
}
