/*
 * Sends any object with a PooledGameObject that enters this trigger back to its pool.
 */
using UnityEngine;

public class RemoveStickersTrigger : MonoBehaviour
{
	private void OnTriggerEnter(Collider otherCollider)
	{
		PooledGameObject pooledObject = otherCollider.gameObject.GetComponent<PooledGameObject>();
		if (pooledObject)
		{
			pooledObject.ReturnToPool();
		}
	}
}
