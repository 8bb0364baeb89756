/*
 * Spawns a hidden label from the EffectText resource, parented to this object and set to face the
 * main camera. ShowText then detaches it at a given point and can float it upward. The resource
 * loads once and is shared by all instances through a static field.
 */
using UnityEngine;

public class EffectText : MonoBehaviour {

	public string effectText;

	static GameObject effectTextResource = null;
	private GameObject effectTextObject;
	private TextMesh textMesh;
	
	void Start () {
		Init ();
	}
	
	public void Init()
	{
		// A failed load leaves this null, so each later Init tries again.
		if ( effectTextResource == null )
		{
			// load resource for first time
			effectTextResource = Resources.Load("EffectText") as GameObject;
		}
		if (effectTextResource) 
		{
			effectTextObject = Instantiate(effectTextResource) as GameObject;
			textMesh = effectTextObject.GetComponent<TextMesh>();
			textMesh.text = effectText;
			effectTextObject.SetActive(false);
			// Parented while hidden, so the label follows this object until shown.
			effectTextObject.transform.parent = this.transform;
			effectTextObject.transform.position = this.transform.position;
			effectTextObject.GetComponent<LookAt>().target = Camera.main.transform;
		}
		else
		{
			Debug.LogError ("EffectText resource not found!");
		}
	}
	
	public string text 
	{ get 
		{
			// Before Init finds a TextMesh, both accessors return defaults.
			if (textMesh)
			{
				return textMesh.text;
			}
			return string.Empty;
		}
		set 
		{
			if (textMesh)
			{
				textMesh.text = value;
			}
			else
			{
				Debug.LogError("EffectText text set - no textMesh!");
			}
		}
	}

	public int fontSize
	{
		get 
		{
			if (textMesh)
			{
				return textMesh.fontSize;
			}
			return 0;
		}
		set 
		{
			if (textMesh)
			{
				textMesh.fontSize = value;
			}
			else
			{
				Debug.LogError("EffectText fontsize set - no textMesh!");
			}
		}		
	}
	
	public void ShowText(Vector3 position, bool floatUpText)
	{
		effectTextObject.SetActive(true);
		// Detached so the label stays where it is shown and survives this object being destroyed.
		effectTextObject.transform.parent = null;
		effectTextObject.transform.position = position;
		if (floatUpText)
		{
			MoveTo moveTo = effectTextObject.AddComponent<MoveTo>();
			moveTo.moveBackPosition = effectTextObject.transform.position+new Vector3(0,4,0);
			moveTo.rate = 0.75f;
		}
	}
}
