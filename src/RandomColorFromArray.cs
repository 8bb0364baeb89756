/*
 * Picks one random colour from colorArray at Start and applies it to the GUI texture, GUI text and
 * renderer materials of this object. With recurse set, it does the same for every descendant.
 * Materials can be limited to those whose names contain one of the given strings.
 */
using UnityEngine;

public class RandomColorFromArray : MonoBehaviour
{
	public Color[] colorArray;
	public bool recurse;
	public string[] specificMaterialNames;
	
	private Color color;

	// Use this for initialization
	private void Start()
	{
		color = colorArray[Random.Range(0, colorArray.Length)];
		
		AssignColorToGameObject(gameObject);
	}
	
	/// <summary>
	/// A null or empty filter accepts every material. Otherwise a substring match is enough, so
	/// "Body" also accepts "Body (Instance)".
	/// </summary>
	private bool IsASpecifiedMaterial(string name)
	{
		if (specificMaterialNames == null)
		{
			return true;
		}

		if (specificMaterialNames.Length == 0)
		{
			return true;
		}

		for (var i = 0; i < specificMaterialNames.Length; i++)
		{
			if (name.Contains(specificMaterialNames[i]))
			{
				return true;
			}
		}

		return false;
	}
	
	private void AssignColorToGameObject(GameObject targetObject)
	{
		if (targetObject)
		{
			if (targetObject.GetComponent<GUITexture>())
			{
				targetObject.GetComponent<GUITexture>().color = color;
			}
			
			if (targetObject.GetComponent<GUIText>())
			{
				targetObject.GetComponent<GUIText>().color = color;
			}
			
			if (targetObject.GetComponent<Renderer>())
			{
				// Reading materials gives this renderer its own copies, so the colour change does
				// not reach the shared material assets.
				for (int i=0; i<targetObject.GetComponent<Renderer>().materials.Length; i++)
				{
					if (IsASpecifiedMaterial(targetObject.GetComponent<Renderer>().materials[i].name))
					{
						targetObject.GetComponent<Renderer>().materials[i].color = color;
						
						if (targetObject.GetComponent<Renderer>().materials[i].HasProperty("_TintColor"))
						{
							targetObject.GetComponent<Renderer>().materials[i].SetColor("_TintColor", color);
						}
					}
				}
			}

		}
		
		for (int i=0; recurse && i<targetObject.transform.childCount; i++)
		{
			AssignColorToGameObject(targetObject.transform.GetChild(i).gameObject);
		}
	}
}
