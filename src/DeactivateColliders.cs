/*
 * Deactivates any object that hits this one if its name contains a listed fragment, or every
 * object that hits it when the list is empty.
 */
using UnityEngine;

public class DeactivateColliders : MonoBehaviour {
	public string[] targetNames;
	void OnCollisionEnter(Collision collision)
	{
		if (targetNames.Length == 0) 
		{
			collision.gameObject.SetActive(false);
			Debug.Log("DeactivateColliders: "+collision.gameObject.name);
		}
		foreach (string key in targetNames)
		{
			if (collision.gameObject.name.Contains(key))
			{
				collision.gameObject.SetActive(false);
				Debug.Log("DeactivateColliders: "+collision.gameObject.name);
			}
		}	
	}
}
