using UnityEngine;

/// <summary>
/// Shows a fill level from 0 to 1 either by scrolling the texture offset or by editing the mesh
/// UVs.
/// </summary>
public class EnergyBar : MonoBehaviour
{
    // Values defined as outside variables for inspector display
    public float percentageToDraw = 1.0f;

    public bool useSimpleMode = true;

    MeshFilter meshFilter;
    Vector2 [] uvArray;

	void Start () {
		// Simple mode never reads the mesh; UpdateTextureCoords reads it if the mode is switched
		// off later.
		if (useSimpleMode) {
			return;
		}

		meshFilter = GetComponent<MeshFilter>();
		uvArray = meshFilter.mesh.uv;

        Debug.Log ("UVs");
        for (int i = 0; i < meshFilter.mesh.uv.Length; i++) {
            Debug.Log (meshFilter.mesh.uv[i].ToString ());
        }
	}
	
	// Update the object and display it
	void Update ()  {
        UpdateTextureCoords();
	}
	
	public void UpdateTextureCoords() {

		float clampedPercentage = Mathf.Clamp (percentageToDraw, 0.0f, 1.0f);

		if (useSimpleMode) {
			// An offset of 1 - p gives 0 when full; at p = 0.25 the texture shifts by 0.75.
			GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2( 0f, 1.0f - clampedPercentage));	// works
		} else {
			if (uvArray == null) {
				meshFilter = GetComponent<MeshFilter>();
				uvArray = meshFilter.mesh.uv;
			}
			uvArray[0].y = -clampedPercentage;
			uvArray[2].y = -clampedPercentage;
			uvArray[1].y = 1.0f - clampedPercentage;
			uvArray[3].y = 1.0f - clampedPercentage;
	
			meshFilter.mesh.uv = uvArray;
		}
	}
}
