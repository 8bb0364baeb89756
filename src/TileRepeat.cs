/*
 * At Start, fills a square grid of copies of this object around itself, stepping by the mesh's
 * scaled size.
 */
using UnityEngine;

public class TileRepeat : MonoBehaviour {

	public int repeatCount = 5;

	
	void Start () 
	{
		Bounds bounds = GetComponent<MeshFilter>().mesh.bounds;
		
		// repeatCount n gives (2n+1)^2 - 1 copies, e.g. 5 gives 120; the centre cell is the
		// original.
		for (int i = -repeatCount; i <= repeatCount; i++) 
		{
			for (int j = -repeatCount; j <= repeatCount; j++) 
			{
				if (i == 0 && j == 0)
				{
					continue;
				}
				
				Vector3 offset = transform.position;
				// X steps by the mesh's X size and Z by its Y size, each times the matching local
				// scale; height stays the same.
				offset += new Vector3(i * bounds.size.x * transform.localScale.x, 0, j * bounds.size.y * transform.localScale.y);
				GameObject chunk = Instantiate(gameObject, offset, transform.rotation) as GameObject;
				// Each clone carries a copy of this component; removing it keeps the clones from
				// tiling again.
				Destroy(chunk.GetComponent<TileRepeat>());
				chunk.transform.parent = transform.parent;
			}	
		}
	}
}
