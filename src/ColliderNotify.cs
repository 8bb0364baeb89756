/*
 * Relays this object's physics contact events to another GameObject. Each of the six collision and
 * trigger callbacks checks its own flag and a set target. It then packs this GameObject and the
 * other collider into a ColliderNotifyData and sends it by SendMessage under the matching OnRemote
 * name. Only collision enter is on by default.
 */
using UnityEngine;

public class ColliderNotify : MonoBehaviour {

	/// <summary>
	/// Passed by value to the receiver. Because source is included, one receiver fed by several
	/// relays can tell which one reported the contact.
	/// </summary>
	public struct ColliderNotifyData
	{
		public GameObject source;
		public Collider incomingCollider;
	}

	/// <summary>
	/// Nothing is sent while this is unset or destroyed, since Unity's object test treats a
	/// destroyed object as false.
	/// </summary>
	public GameObject objectToNotify;

	public bool notifyOnCollisionEnter = true;
	public bool notifyOnCollisionStay;
	public bool notifyOnCollisionExit;

	public bool notifyOnTriggerEnter;
	public bool notifyOnTriggerStay;
	public bool notifyOnTriggerExit;

	void OnCollisionEnter (Collision other)
	{
		if (objectToNotify && notifyOnCollisionEnter)
		{
			ColliderNotifyData collisionData = new ColliderNotifyData();
			collisionData.source = this.gameObject;
			collisionData.incomingCollider = other.collider;
			// DontRequireReceiver stops SendMessage from logging an error when no script on the
			// target defines the method.
			objectToNotify.SendMessage("OnRemoteCollisionEnter",collisionData,SendMessageOptions.DontRequireReceiver); // "OnRemoteCollisionEnter"
		}
	}

	void OnCollisionStay (Collision other)
	{
		if (objectToNotify && notifyOnCollisionStay)
		{
			ColliderNotifyData collisionData = new ColliderNotifyData();
			collisionData.source = this.gameObject;
			collisionData.incomingCollider = other.collider;
			objectToNotify.SendMessage("OnRemoteCollisionStay",collisionData,SendMessageOptions.DontRequireReceiver); //"OnRemoteCollisionStay"
		}
	}

	void OnCollisionExit (Collision other)
	{
		if (objectToNotify && notifyOnCollisionExit)
		{
			ColliderNotifyData collisionData = new ColliderNotifyData();
			collisionData.source = this.gameObject;
			collisionData.incomingCollider = other.collider;
			objectToNotify.SendMessage("OnRemoteCollisionExit",collisionData,SendMessageOptions.DontRequireReceiver); // "OnRemoteCollisionExit"
		}
	}

	void OnTriggerEnter (Collider other)
	{
		if (objectToNotify && notifyOnTriggerEnter)
		{
			ColliderNotifyData collisionData = new ColliderNotifyData();
			collisionData.source = this.gameObject;
			// Trigger callbacks get the other Collider directly, so there is no Collision to read
			// it from.
			collisionData.incomingCollider = other;
			objectToNotify.SendMessage("OnRemoteTriggerEnter",collisionData,SendMessageOptions.DontRequireReceiver); // "OnRemoteTriggerEnter"
		}
	}
	void OnTriggerStay (Collider other)
	{
		if (objectToNotify && notifyOnTriggerStay)
		{
			ColliderNotifyData collisionData = new ColliderNotifyData();
			collisionData.source = this.gameObject;
			collisionData.incomingCollider = other;
			objectToNotify.SendMessage("OnRemoteTriggerStay",collisionData,SendMessageOptions.DontRequireReceiver); // "OnRemoteTriggerStay"
		}
	}
	void OnTriggerExit (Collider other)
	{
		if (objectToNotify && notifyOnTriggerExit)
		{
			ColliderNotifyData collisionData = new ColliderNotifyData();
			collisionData.source = this.gameObject;
			collisionData.incomingCollider = other;
			objectToNotify.SendMessage("OnRemoteTriggerExit",collisionData,SendMessageOptions.DontRequireReceiver); // "OnRemoteTriggerExit"
		}
	}
}
