/*
 * Switches colors and textures on this object's materials, and optionally its children's, to the
 * entry at one index shared by several sets. Each set keeps colors and textures by index and
 * limits changes to materials whose names contain one of its name fragments. If dataFile names a
 * Resources text asset, its contents replace the sets once, before the first switch: the first
 * line holds pipe-separated material names and each later line one color. Start applies a forced
 * index and then, if asked, a random one. SwitchColor clears both requests, so a switch made
 * before Start is not overridden there.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorSwitcher : MonoBehaviour {

	[System.Serializable]
	public class ColorSwitchSet
	{
		public Color[] colorArray;
		public Texture[] textureArray;
		
		public string[] targetMaterialNames;
		public bool applyToChildren = true;
	}

	public ColorSwitchSet[] colorSwitchSets;
	/// <summary>
	/// Any negative value skips the forced switch at start.
	/// </summary>
	public int forceColorIndexAtStart = -1;
	public bool randomizeColorAtStart;

	void Start() 
	{
		InitializeFromFileData();
		if (forceColorIndexAtStart>=0)
		{
			SwitchColor(forceColorIndexAtStart);
		}
		if (randomizeColorAtStart)
		{
			Randomize();
		}
	}

	public string dataFile = string.Empty;
	/// <summary>
	/// Set before loading, so the asset is read at most once even though both Start and SwitchColor
	/// call the loader.
	/// </summary>
	bool hasLoaded;

	void InitializeFromFileData()
	{
		if ((dataFile != string.Empty) && (!hasLoaded) )
		{
			hasLoaded = true;
			TextAsset ta = Resources.Load(dataFile) as TextAsset;
			
			Deserialize(ta.text);
		}
	}

	/// <summary>
	/// Only SwitchColor sets this, and Increment steps from it.
	/// </summary>
	public int currentColorIndex{get;private set;}
	public void SwitchColor(int colorIndex)
	{
		InitializeFromFileData();
		forceColorIndexAtStart = -1;
		randomizeColorAtStart = false;
		foreach (ColorSwitchSet colorSwitchSet in colorSwitchSets)
		{
			// Each set is checked on its own, so sets of different lengths can share an index:
			// index 3 applies a 5-color set but skips a 3-color one.
			if (colorSwitchSet.colorArray != null && colorSwitchSet.colorArray.Length>colorIndex)
			{
				AssignColorToGameObject(this.gameObject,colorSwitchSet.colorArray[colorIndex],colorSwitchSet.targetMaterialNames,colorSwitchSet.applyToChildren);
			}
			if (colorSwitchSet.textureArray != null && colorSwitchSet.textureArray.Length>colorIndex)
			{
				AssignTextureToGameObject(this.gameObject,colorSwitchSet.textureArray[colorIndex],colorSwitchSet.targetMaterialNames,colorSwitchSet.applyToChildren);
			}
		}
		currentColorIndex = colorIndex;
	}
	public void Increment()
	{
		int newIndex = currentColorIndex+1;
		// The wrap bound comes from the first set only. With 4 colors and 2 textures the bound is
		// 3, so from index 3 the next index is 0.
		int maxArrayLength = Mathf.Max( colorSwitchSets[0].colorArray.Length, colorSwitchSets[0].textureArray.Length ) - 1;
		if (newIndex>maxArrayLength)
		{
			newIndex = 0;
		}
		SwitchColor(newIndex);
	}

	private bool IsASpecifiedMaterial(string[] targetMaterialNames, string name)
	{
		// Null or empty names match every material. Otherwise a substring match is enough, so a
		// fragment "Body" matches a material named "Body (Instance)".
		if (targetMaterialNames == null) return true;
		if (targetMaterialNames.Length == 0 ) return true;		
		for(int i=0;i<targetMaterialNames.Length;i++)
		{
			if (name.Contains(targetMaterialNames[i])) 
			{
				return true;
			}
		}		
		return false;
	}
	
	private void AssignColorToGameObject(GameObject targetObject, Color color, string[] targetMaterialNames, bool applyToChildren)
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
				// Reading materials gives this renderer its own material instances, so changes do
				// not reach other objects that share the material.
				for (int i=0; i<targetObject.GetComponent<Renderer>().materials.Length; i++)
				{
					if ( IsASpecifiedMaterial( targetMaterialNames, targetObject.GetComponent<Renderer>().materials[i].name) )
					{
						targetObject.GetComponent<Renderer>().materials[i].color = color;
						// Shaders that tint through _TintColor instead of the main color get the
						// same color too.
						if (targetObject.GetComponent<Renderer>().materials[i].HasProperty("_TintColor"))
						{
							targetObject.GetComponent<Renderer>().materials[i].SetColor("_TintColor",color);
						}
					}
				}			
			}
		}
		
		// Recurses depth-first with the same settings, so the whole hierarchy under the starting
		// object is covered.
		if (applyToChildren)
		{
			for(int i=0;i<targetObject.transform.childCount;i++)
			{
				AssignColorToGameObject(targetObject.transform.GetChild(i).gameObject, color, targetMaterialNames, applyToChildren);
			}
		}
	}
	
	private void AssignTextureToGameObject(GameObject targetObject, Texture texture, string[] targetMaterialNames, bool applyToChildren)
	{
		if (targetObject)
		{
			if (targetObject.GetComponent<GUITexture>())
			{
				targetObject.GetComponent<GUITexture>().texture = texture;
			}
			if (targetObject.GetComponent<Renderer>())
			{
				for (int i=0; i<targetObject.GetComponent<Renderer>().materials.Length; i++)
				{
					if (IsASpecifiedMaterial( targetMaterialNames, targetObject.GetComponent<Renderer>().materials[i].name))
					{
						targetObject.GetComponent<Renderer>().materials[i].mainTexture = texture;
					}
				}			
			}
		}

		if (applyToChildren)
		{
			for(int i=0;i<targetObject.transform.childCount;i++)
			{
				AssignTextureToGameObject(targetObject.transform.GetChild(i).gameObject, texture, targetMaterialNames, applyToChildren);
			}
		}
	}
	public void Randomize()
	{
	    if (colorSwitchSets != null && colorSwitchSets.Length>0)
		{
			// A missing array counts as length 1. With no arrays the pick is always 0, and with 3
			// colors and no textures it is 0 to 2, because the integer Random.Range excludes its
			// maximum.
			int arrayLength = Mathf.Max(colorSwitchSets[0].colorArray == null ? 1: colorSwitchSets[0].colorArray.Length, colorSwitchSets[0].textureArray == null ? 1: colorSwitchSets[0].textureArray.Length );
			SwitchColor(Random.Range(0,arrayLength));
		}
		else
		{
			SwitchColor(0);
		}
	}		

	private void Deserialize(string data)
	{
		string[] lines = data.Split(new string[]{"\r\n","\n"}, System.StringSplitOptions.RemoveEmptyEntries);
		
		List<ColorSwitchSet> colorSwitchSetList = new List<ColorSwitchSet>();
		ColorSwitchSet colorSwitchSet = new ColorSwitchSet();
		// Empty pieces between pipes are dropped.
		colorSwitchSet.targetMaterialNames = lines[0].Split(new string[]{"|"}, System.StringSplitOptions.RemoveEmptyEntries);
		
		List<Color> colorList = new List<Color>();
		for(int i=1;i<lines.Length;i++)
		{
			Color c = AltaNix.Utilities.ParseColor(lines[i]);
			colorList.Add(c);
		}
		colorSwitchSet.colorArray = colorList.ToArray();
		// Loaded data carries colors only. The empty texture array makes SwitchColor skip
		// textures.
		colorSwitchSet.textureArray = new Texture[0];
		colorSwitchSetList.Add(colorSwitchSet);
		
		colorSwitchSets = colorSwitchSetList.ToArray();
	}
}
