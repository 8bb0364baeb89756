/*
 * Fills this object with cloneCount copies of its first child; copy i, counting from zero, is
 * shifted by offset times i+1 and parented here.
 */
using UnityEngine;

public class CloneContainer : MonoBehaviour 
{
	public int cloneCount = 100;
	public Vector3 offset = new Vector3(1f, 1f, 1f);

	// Use this for initialization
	void Start () 
	{
		GameObject go = transform.GetChild(0).gameObject;
		
		for ( int i = 0; i < cloneCount; i++ )
		{
			GameObject newGo = Instantiate(go, go.transform.position + offset * (i+1), go.transform.rotation) as GameObject;
			
			newGo.transform.parent = transform;
		}
	}
}
