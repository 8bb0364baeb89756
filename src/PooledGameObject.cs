/*
 * Returns an object to its pool by moving it under the pool object, when one is set, and
 * deactivating it.
 */
using UnityEngine;

public class PooledGameObject : MonoBehaviour
{
	public GameObjectPool parentPool;

	public void ReturnToPool()
	{
		if (parentPool)
		{
			transform.parent = parentPool.gameObject.transform;
		}
		gameObject.SetActive(false);
    }
}
