/*
 * Turns this object into a pickup, speed ramp, mine or breakable obstacle that reacts to any
 * DynamicObject touching it. Start prepares shared sounds, an optional hidden caption and, for
 * mines, a paused explosion. The trigger and collision callbacks then play a sound, call the
 * DynamicObject's matching method and retire this object through FadeAway or ExplodeMine. FadeAway
 * and OnCollisionEnter share the isFading flag, so an object starts retiring at most once.
 */
using UnityEngine;
using System.Collections;

public class EffectTrigger : MonoBehaviour {
	public enum Effect {
		TurboItem,
		TurboRamp,
		Mine,
		FadeOnCollision,
		SlowMotion,
		Invincibility,
		Manual
	}
	
	public Effect type;
	public string effectText = string.Empty;
	
	public const string NoTriggerTag = "NoEffectTriggers";
	
	private float fadeTime = 1.0f;
	
	public float explosionForce = 300;
	private GameObject explosionEffect;
	
	private GameObject effectTextObject;
	
	/// <summary>
	/// These are static, so Start loads each clip only while it is still null and later instances
	/// reuse it.
	/// </summary>
	private static AudioClip collisionSound;
	private static AudioClip treasureSound;
	private static AudioClip mineSound;
	
	private bool isFading;

	// Use this for initialization
	void Start () {
		if (collisionSound == null) {
			collisionSound = Resources.Load ("CollisionSound") as AudioClip;
		}
		
		if (treasureSound == null) {
			treasureSound = Resources.Load ("TreasureSound") as AudioClip;
		}
		
		if (mineSound == null) {
			mineSound = Resources.Load ("MineSound") as AudioClip;
		}
		
		// load the effect text
		if (effectText != string.Empty) {
			effectTextObject = Resources.Load ("EffectText") as GameObject;
			if (effectTextObject) {
				effectTextObject = Instantiate(effectTextObject) as GameObject;
				
				effectTextObject.GetComponent<TextMesh>().text = effectText;
				effectTextObject.SetActive (false);
				
				effectTextObject.transform.parent = transform;
				effectTextObject.transform.position = transform.position;
				
				effectTextObject.GetComponent<LookAt>().target = Camera.main.transform;
			} else {
				Debug.LogError("EffectText resource not found!");
			}
		}
		
		//explosion effect
		if (type == Effect.Mine) {
			gameObject.GetComponent<Fade>().enabled = false;
			
			explosionEffect = Resources.Load ("ExplosionEffect") as GameObject;
			if (explosionEffect) {
				explosionEffect = Instantiate(explosionEffect) as GameObject;
				explosionEffect.transform.position = transform.position;
				explosionEffect.transform.parent = transform;
				
				explosionEffect.GetComponent<ParticleSystem>().Pause();
			} else {
				Debug.LogError("EffectTrigger: explosion effect not found!");
			}
		}
	}
	
	public void ShowText(bool floatUpText) {
		effectTextObject.SetActive (true);
		// Unparenting lets the caption stay in the scene after this object is destroyed.
		effectTextObject.transform.parent = null;
	}
	
	public IEnumerator FadeAway() {
		// isFading is set before the Fade check, so repeat calls do nothing, even when the Fade
		// turned out to be missing.
		if (isFading == false) {
			isFading = true;
			
			Fade fade = gameObject.GetComponent<Fade>();
			if (fade) {
				fade.enabled = true;
			} else {
				Debug.LogError("Fade effect object '" + name + "' does not have a Fade component.");
				yield break;
			}
			
			// With fadeTime 1.0, the colliders go off after 0.5 s and the object is destroyed 0.5
			// s after that.
			yield return new WaitForSeconds(fadeTime / 2);
			
			foreach (Collider c in GetComponents<Collider>())
				c.enabled = false;
			
			yield return new WaitForSeconds(fadeTime / 2);
			
			if (gameObject) {
				Destroy(gameObject);
			}
		}
	}
	
	void OnCollisionEnter(Collision collision) {
		if (collision.collider.tag == NoTriggerTag) {
			return;
		}
		
		// The DynamicObject is looked up on the attached rigidbody's object, so a hit on any child
		// collider of that body counts.
		Rigidbody otherRigidBody = collision.collider.attachedRigidbody;
		DynamicObject otherDynamicObject = null;
		if (otherRigidBody) {
			otherDynamicObject = otherRigidBody.gameObject.GetComponent<DynamicObject>();
		}
		
		
		if (type == Effect.FadeOnCollision && otherDynamicObject) {
			if (!isFading) {
				AudioSource.PlayClipAtPoint (collisionSound, transform.position);
				
				// An invincible object smashes through at once instead of waiting for a fade.
				// isFading blocks further contacts until the deferred Destroy takes effect.
				if (otherDynamicObject.isInvincible) {
					GetComponent<Collider>().enabled = false;
					Destroy (gameObject);
					isFading = true;
				} else {
					StartCoroutine (FadeAway());
				}
			}
		}
	}
	
	void OnTriggerStay(Collider otherCollider) {
		if (otherCollider.tag == NoTriggerTag) {
			return;
		}
		
		// This runs on every physics step while the object overlaps, so a ramp keeps pushing it
		// along the ramp's local up axis.
		DynamicObject otherDynamicObject = otherCollider.gameObject.GetComponent<DynamicObject>();
		if (otherDynamicObject) {
			
			if (effectTextObject) {
				effectTextObject.SetActive (true);
				effectTextObject.transform.parent = null;
			}
			
			if (type == Effect.TurboRamp) {
				Quaternion direction = Quaternion.LookRotation(transform.up, Vector3.up);
				
				otherDynamicObject.DoTurboRamp(direction);
			}
		}
	}
	
	void OnTriggerEnter(Collider otherCollider) {
		if (otherCollider.tag == NoTriggerTag) {
			return;
		}

		DynamicObject otherDynamicObject = otherCollider.gameObject.GetComponent<DynamicObject>();
		if (otherDynamicObject) {

			if (effectTextObject) {
				effectTextObject.SetActive (true);
				effectTextObject.transform.parent = null;
			}

			// Each pickup disables its collider so its effect applies once while the object
			// lingers. Manual and FadeOnCollision take no branch and only reveal the caption.
			if (type == Effect.TurboItem) {
				AudioSource.PlayClipAtPoint (treasureSound, transform.position);
				
				otherDynamicObject.DoTurboItem();
				GetComponent<Collider>().enabled = false;
				StartCoroutine (FadeAway());
			} else if (type == Effect.Mine) {
				AudioSource.PlayClipAtPoint (mineSound, transform.position);

				GetComponent<Collider>().enabled = false;
				ExplodeMine (otherDynamicObject);
			} else if (type == Effect.SlowMotion) {
				AudioSource.PlayClipAtPoint (treasureSound, transform.position);
				
				otherDynamicObject.DoSlowMotion ();
				GetComponent<Collider>().enabled = false;
				StartCoroutine (FadeAway());
			} else if (type == Effect.Invincibility) {
				AudioSource.PlayClipAtPoint (treasureSound, transform.position);
				
				otherDynamicObject.DoInvincibility ();
				GetComponent<Collider>().enabled = false;
				StartCoroutine (FadeAway());
			}
		}
	}
	
	void ExplodeMine (DynamicObject dynamicObject) {
		if (!dynamicObject.isInvincible) {
			dynamicObject.DoExplosionImpact (explosionForce, transform.position, 10.0f);
		}
		
		explosionEffect.GetComponent<ParticleSystem>().Play ();
		// The effect is detached so it outlives the mine: the mine goes after 1 s and the effect
		// after 2 s.
		explosionEffect.transform.parent = null;
		
		GetComponent<Fade>().enabled = true;
		
		Destroy (explosionEffect.gameObject, 2);
		Destroy (gameObject, 1.0f);
	}
}
