/*
 * A lazily created singleton that reports whether the app runs as the free version. On first
 * access it creates a GameObject holding this component. The component checks a PlayerPrefs unlock
 * flag, and otherwise uses the flag from the loaded settings asset. SetToPaidVersion stores the
 * unlock and evaluates the state again.
 */
using UnityEngine;

public class FreeVsPaidManager : MonoBehaviour {
	private const string unlockPrefsKey = "IsUnlockedViaIAP";
	private static FreeVsPaidManager _instance;

	private bool _isFreeVersion;
	
	private static FreeVsPaidManager instance {
		get {
			// Unity's null check is also true for a destroyed component. OnDestroy clears the
			// field as well, so the next access builds a new instance.
			if (_instance == null) {
				CreateInstance();
			}
			return _instance;
		}
	}

	public static bool isFreeVersion { get { return instance._isFreeVersion; } }
	
	private static void CreateInstance() {
		GameObject manager = new GameObject("FreeVsPaidManager");
		
		FreeVsPaidManager freeVsPaid = manager.AddComponent<FreeVsPaidManager>();
		freeVsPaid.Init();
	}
	
	private void Init() {
		
		_instance = this;

		RefreshFreeVsPaidState();
	}
	
	private void RefreshFreeVsPaidState() {
		// GetInt returns 0 for a missing key, so a fresh install is not unlocked.
		bool unlockedViaPrefs = PlayerPrefs.GetInt(unlockPrefsKey) == 1;
		if (unlockedViaPrefs) {
			_isFreeVersion = false;
			
		} else {
			FreeVsPaidStorageAsset storageAsset = FreeVsPaidStorageAsset.Load();
			_isFreeVersion = storageAsset.isFreeVersion;
			// Load puts a new object into the scene, so it is destroyed once its flag has been
			// read.
			Object.Destroy(storageAsset.gameObject);			
		}
	}
	
	void OnDestroy() {
		_instance = null;
	}				

	#region Upgrade to paid version
	public static void SetToPaidVersion() {
		PlayerPrefs.SetInt(unlockPrefsKey, 1);
		
		instance.RefreshFreeVsPaidState();
	}
	#endregion							
}
