/*
 * Base for objects that take steering input. Axis values and speed commands go into protected
 * state, which UpdateInput clears on each call unless a subclass overrides it. Speed commands
 * overwrite one another, so the last one before the state is read wins. Further flags and timers
 * cover turbo ramps, invincibility, stunts, ground contact and rotation limits.
 */
using UnityEngine;

public class DynamicObject : MonoBehaviour {
	
	public enum SpeedInputState
	{
		None,
		Braking,
		Accelerating,
		Turbo
	}
	protected SpeedInputState speedInputState;
	
	// input state
	protected float horizontalInput;
	protected float verticalInput;
	protected bool isTurboRamp;
	protected bool isTurboItem;
	protected bool isDoingStunt;
	protected bool isAttacking;
	protected Vector3 targetEulers;
	public bool isOnGround;
	
	public Vector3 startPosition{get; protected set;}
	public Vector3 startRotation{get; protected set;}

	// called when input applies to this object 
	public virtual void AssignAxisInputValues(float horizontal, float vertical)
	{
		horizontalInput = horizontal;
		verticalInput = vertical;
	}	
	// called when we lose control of the input
	public virtual void ResetInput()
	{
		horizontalInput = 0;
		verticalInput = 0;
		// Turbo flags, isDoingStunt and targetEulers are not cleared here.
		speedInputState = SpeedInputState.None;
		isAttacking = false;
	}	
	// called every frame to update input
	public virtual void UpdateInput()
	{
		// An override that skips this base call keeps its input across calls.
		ResetInput();
	}
	public virtual void Brake()
	{
		speedInputState = SpeedInputState.Braking;
	}
	public virtual void Accelerate()
	{
		speedInputState = SpeedInputState.Accelerating;
	}
	public virtual void DoTurbo()
	{
		speedInputState = SpeedInputState.Turbo;
	}
	/// <summary>
	/// Snaps rotation at once and stores its Euler angles in targetEulers.
	/// </summary>
	public void DoTurboRamp(Quaternion rotation)
	{
		transform.rotation = rotation;
		isTurboItem = true;
		isTurboRamp = true;
		speedInputState = SpeedInputState.Turbo;
		targetEulers = rotation.eulerAngles;
	}
	public bool isInvincible
	{
		// With the default start of -1000 this is false until DoInvincibility runs. After that it
		// lasts invincibilityDuration seconds: a start at 10 with duration 6 stays true through
		// 16.
		get { return Time.time <= invincibilityStartTime+invincibilityDuration;}
	}	
	protected float invincibilityStartTime = -1000;
	public float invincibilityDuration = 6;
	
	public virtual void DoInvincibility()
	{
		invincibilityStartTime = Time.time;
		// Invincibility also starts a turbo.
		DoTurboItem();
	}
	public virtual void DoSlowMotion()
	{
		
	}
	public void DoTurboItem()
	{
		isTurboItem = true;
		speedInputState = SpeedInputState.Turbo;
	}
	public virtual void DoStunt()
	{
		isDoingStunt = true;
	}
	
	public virtual void Attack()
	{
		isAttacking = true;
	}
	// start physics-based falling out of world
	public virtual void DoExplosionImpact(float explosionForce, Vector3 explosionOrigin, float explosionMaxDistance)
	{
		Brake();
		GetComponent<Rigidbody>().AddExplosionForce(explosionForce,explosionOrigin,explosionMaxDistance);
	}	
	void OnCollisionStay(Collision collision)
	{
		// Only contacts tagged Ground set this flag, and this class never clears it.
		if (collision.transform.tag == "Ground")
		{
			isOnGround = true;
		}
	}
	
	protected Vector3 rotationLimits = new Vector3(-1,-1,-1);	// -1,-1,-1 is no limit
	protected Vector3 rotationBasis;
	public void SetRotationLimits( Vector3 newBasis, Vector3 newLimits)
	{
		rotationBasis = newBasis;
		rotationLimits = newLimits;
	}
	public void SetRigidbodyLimits(Vector3 rotationBasis, Vector3 rotationLimits, RigidbodyConstraints constraints)
	{
		SetRotationLimits(rotationBasis, rotationLimits);
		if ( GetComponent<Rigidbody>().constraints != constraints)
		{
			GetComponent<Rigidbody>().constraints = constraints;
		}	
	}
	public Vector3 forwardVelocityVector
	{
		get
		{
			// Velocity in local axes, so z is speed along the object's forward direction.
			return transform.InverseTransformDirection( GetComponent<Rigidbody>().velocity );
		}
	}
	public float forwardVelocityMagnitude
	{
		get
		{
			// Equals world speed, because a direction change does not change vector length.
			return transform.InverseTransformDirection( GetComponent<Rigidbody>().velocity ).magnitude;
		}
	}
}
