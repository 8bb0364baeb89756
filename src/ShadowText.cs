/*
 * Copies the parent's text onto this object on enable and every LateUpdate, using GUIText first
 * and TextMesh otherwise. For TextMesh, it also sets the material's _Color to black when that
 * property exists. Without a matching component on both, it logs an error and deactivates itself.
 */
using UnityEngine;

public class ShadowText : MonoBehaviour
{
	
	void LateUpdate() {
		UpdateText();
	}
	
	void OnEnable() {
		UpdateText();
	}
	
	void UpdateText()
	{
		if (GetComponent<GUIText>() && transform.parent && transform.parent.gameObject.GetComponent<GUIText>())
		{
			GetComponent<GUIText>().text = transform.parent.gameObject.GetComponent<GUIText>().text;
		} else if (GetComponent<TextMesh>() && transform.parent && transform.parent.gameObject.GetComponent<TextMesh>())
		{
            if (GetComponent<Renderer>().material.HasProperty("_Color"))
                GetComponent<Renderer>().material.SetColor("_Color", Color.black);
			GetComponent<TextMesh>().text = transform.parent.gameObject.GetComponent<TextMesh>().text;
		}
		else
		{
			Debug.LogError("ShadowText for object " + name + " did not find a guitext, textmesh, or equipped parent!");
			gameObject.SetActive(false);
		}
	}
}
