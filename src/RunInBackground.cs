/*
 * At Start, lets the app keep running when unfocused on each platform whose flag is set; it never
 * turns background running off.
 */
using UnityEngine;

public class RunInBackground : MonoBehaviour
{
	public bool onMobile = true;
	public bool inEditor = true;
	public bool inWebPlayer = true;

	private void Start()
	{
		if (Application.isMobilePlatform && onMobile)
		{
			Application.runInBackground = true;
		}
		
		if (Application.isEditor && inEditor)
		{
			Application.runInBackground = true;
		}

		if (Application.isWebPlayer && inWebPlayer)
		{
			Application.runInBackground = true;
		}
	}
}
