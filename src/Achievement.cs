/*
 * Holds one achievement row. Load fills it from a comma-separated record and supplies default
 * text, Start copies the text onto its TextMesh labels, and SetEarned shows the check mark. Speed
 * and ProfitMultiplier achievements always target their parent enterprise, while
 * OtherEnterpriseProfitMultiplier keeps the target read from the record.
 */
using UnityEngine;
using AltaNix;

public class Achievement : MonoBehaviour {

	public enum Type { Speed, ProfitMultiplier, OtherEnterpriseProfitMultiplier }
	public Type type = Type.Speed;

	public GameObject icon;
	public GameObject checkMark;
	public TextMesh nameIndicator;
	public TextMesh descriptionIndicator;

	/// <summary>
	/// Unlike the other indicators, this one is not looked up in Start, so it relies on a reference
	/// set on the component.
	/// </summary>
	public TextMesh amountIndicator;

	public string description { get; private set; }
	public double cost { get; private set; }
	public int targetEnterprise { get; private set; }
	public int modifier { get; private set; }

	public bool isEarned { get; private set; }

	void Start () {
		isEarned = false;

		icon = transform.Find("IconButton").gameObject;
		nameIndicator = CapUtility.FindComponentInTransform<TextMesh>(transform, "NameIndicator");
		descriptionIndicator = CapUtility.FindComponentInTransform<TextMesh>(transform, "DescriptionIndicator");

		// name here is the object name, which Load may have replaced with the record's name or
		// with an enterprise name.
		nameIndicator.text = name;
		descriptionIndicator.text = description;
		
		amountIndicator.text = cost.ToString("0");
	}

	public void SetEarned()
	{
		isEarned = true;
		checkMark.SetActive(true);
	}

	/// <summary>
	/// Expects at least six fields, and an empty name or description is replaced with a default.
	/// Example: "Faster,,1000,1,0,3" with parent 2 gives a ProfitMultiplier targeting enterprise 2,
	/// described as "Profits X 3!".
	/// </summary>
	public void Load(string data, int parentEnterpriseIndex) {
		/*	EXAMPLE CSV DATA
		 * 	name,description (empty uses default),cost,type,targetEnterprise,modifier
		 */
		string[] words = data.Split(new char[] { ',' });

		name = words[0];
		description = words[1];

		cost = System.Convert.ToDouble(words[2]);

		type = (Type)System.Convert.ToInt32(words[3]);

		targetEnterprise = System.Convert.ToInt32(words[4]);
		modifier = System.Convert.ToInt32(words[5]);

		if (modifier == 0)
		{
			Debug.LogError("Achievement:Load () modifier is ZERO! [" +
			               parentEnterpriseIndex +
						   "] " + name + " - " + description);
		}

		icon.GetComponent<Renderer>().material.mainTexture = CapGameManager.instance.enterprises[parentEnterpriseIndex].iconTexture;

		switch (type)
		{
		case Type.Speed:
			targetEnterprise = parentEnterpriseIndex;
			if (description == string.Empty) {
				description = "Double speed!";
			}
			break;
		case Type.ProfitMultiplier:
			targetEnterprise = parentEnterpriseIndex;
			if (description == string.Empty) {
				description = "Profits X " + modifier + "!";
			}
			break;
		case Type.OtherEnterpriseProfitMultiplier:
			if (description == string.Empty) {
				description = CapGameManager.instance.enterprises[targetEnterprise].name + " profits X " + modifier + "!";
			}
			break;
		}

		// Runs after the switch, so for the first two types the fallback name is the parent
		// enterprise's.
		if (name == string.Empty) { 
			name = CapGameManager.instance.enterprises[targetEnterprise].name; 
		}
	}

	public override string ToString()
	{
		return name + " - " + description + " - " + cost + " - " + type + " - " + targetEnterprise + " - " + modifier;
	}
}
