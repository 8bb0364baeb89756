/*
 * Holds two process-wide flags, edition unlock (true by default) and purchase availability (false
 * by default). Anything can read them, but only the two static setters change them.
 */
using UnityEngine;

public class EditionManagerInterface : MonoBehaviour {

	private static bool _isUnlockedEdition = true;
	public static bool isUnlocked
	{
		get { return _isUnlockedEdition;}
	}
	private static bool _isIapInitialized;
	public static bool isIapInitialized
	{
		get { return _isIapInitialized;}
	}	
	static public void SetUnlocked(bool isSetUnlocked)
	{
		_isUnlockedEdition = isSetUnlocked;
	}
	public static void SetIapAvailable(bool isSetAvailable)
	{
		_isIapInitialized = isSetAvailable;
	}
}
