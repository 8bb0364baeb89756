/*
 * Tags an object with a display name, found from a collider through GetFromCollider.
 */
using UnityEngine;

public class TapObject : MonoBehaviour
{
	public string displayName;

	public static TapObject GetFromCollider (Collider collider)
	{
		return collider.gameObject.GetComponent<TapObject>();
	}
}
