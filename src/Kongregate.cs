/*
 * Bridges Unity and the Kongregate JavaScript API: C# sends script to the page with
 * Application.ExternalEval, and the page answers by SendMessage to methods on this GameObject by
 * name. Awake keeps the first instance alive across scene loads. In browser builds it then asks
 * the page's kongregateUnitySupport to initialise and report the user to OnKongregateUserKnown.
 * That callback stores the user, requests the owned item list (each item returns through
 * RestoreKongregatePurchase), registers a login listener that later calls
 * OnKongregateUserSignedIn, and marks the API loaded. New purchases and restored ones both reach
 * subscribers through PurchasedEvent, and status messages feed a rolling log drawn by OnGUI.
 */
using UnityEngine;

public class Kongregate : MonoBehaviour 
{
	private static Kongregate _instance = null;

	/// <summary>
	/// Rolling log of the latest 15 status lines, oldest at index 0; it is static so the static
	/// LogStatus can write it without an instance.
	/// </summary>
	private static string[] statusArray = new string[15];
	
	/// <summary>
	/// When set, Awake marks the API loaded under spoofUserId, Update keeps userId equal to
	/// spoofUserId, and purchases succeed without calling the page.
	/// </summary>
	public bool spoofMode;
	public int spoofUserId = 1;
	public bool showDebug = false;
	
	public event KongregatePurchaseEvent PurchasedEvent;
	public event KongregateUserSignedInEvent UserSignedInEvent;
	
	public static Kongregate instance
	{
		get{return _instance;}
	}
	
	public string username
	{
		get;
		private set; 
	}	
	public int userId
	{
		get; 		
		private set; 
	}
	
	public string gameAuthToken
	{
		get; 		
		private set; 
	}
	
	public static string status
	{
		get;
		private set;
	}
	
	private bool isApiLoaded = false;
	
	public static bool isKongregateConnected
	{
		get { return instance.isApiLoaded; }
	}
	/// <summary>
	/// Id of the purchase in flight; the page's success message carries null, so
	/// OnKongregatePurchaseResultSuccess reads the id from here.
	/// </summary>
	private string kongregatePurchaseItemId;
	
	void Awake()
	{
		// A second copy, for example from reloading the scene that holds it, destroys itself so
		// the first instance kept by DontDestroyOnLoad stays the only one.
		if (_instance)
		{
			Debug.Log("Kongregate: --------------- duplicate found!  Destroying GO -------------");
			Destroy(this.gameObject);
			return;
		}	
		
		// init our vars
		userId = 0;			
		username = "Guest";
		gameAuthToken = "";
		
		if (spoofMode)
		{
			userId = spoofUserId;
			isApiLoaded = true;	
		}
		
		Debug.Log("Awake kongregate");
		DontDestroyOnLoad(this.gameObject);
		_instance = this;
		// ExternalEval needs a hosting page, so initialisation only starts in web player or WebGL
		// builds.
		if (Application.isWebPlayer || Application.platform == RuntimePlatform.WebGLPlayer) InitializeKongregateAPI();
	}
	
	void Update()
	{
		if(Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.BackQuote)) // backquote = tilde (above Esc)
			showDebug = !showDebug;
		// Changing spoofUserId at run time updates userId and raises a sign-in, as a real login
		// would.
		if(spoofMode && userId != spoofUserId)
		{
			userId = spoofUserId;
			UserSignedInEvent(this);
		}
	}
	
	//call this at the beginning, and when the game tries to purchase an item to ensure the player is still signed in
	public void InitializeKongregateAPI()
	{
		// Once loaded, calling again re-requests the item list instead of initialising twice, so
		// owned items are restored again.
		if(isApiLoaded)
		{
			RestoreAllPurchases();
			return;
		}
		LogStatus("InitializeKongregateAPI...");
		// The object's name goes into the script so the page can SendMessage back to it; the
		// typeof guard makes the call do nothing when the support script is absent.
		Application.ExternalEval("if(typeof(kongregateUnitySupport) != 'undefined'){ " + "kongregateUnitySupport.initAPI('" + this.gameObject.name + "', " + "'OnKongregateUserKnown');};");	
	}
	
	void OnKongregateUserSignedIn(string userInfoString)
	{
		LogStatus("OnKongregatUserSignedIn");
		// Expects "id|name|token", for example "42|guest1|tok" gives userId 42; fewer than three
		// fields or a non-numeric id throws here.
		string[] userInfoArray = userInfoString.Split('|');
		userId = int.Parse(userInfoArray[0]);
		username = userInfoArray[1];
		gameAuthToken = userInfoArray[2];
		
		LogStatus("-- NEW USER -- User id: " + userId + " - name: " + username);
		
		UserSignedInEvent(this);
	}
	
	//check each time the user signs in, and restore all their purchases
	public void RestoreAllPurchases()
	{
		// http://www.kongregate.com/forums/9-kongregate-game-developer-realm/topics/197238-unity-wiki-kongregate-support#message-815678
		Application.ExternalEval
		(
			"kongregate.mtx.requestUserItemList(null, function(result){" +
			"   kongregateUnitySupport.getUnityObject().SendMessage('" + this.gameObject.name + "', 'LogStatus', 'In requestUserItemList');" + 
			"    if(result.success){" +			
			"       kongregateUnitySupport.getUnityObject().SendMessage('" + this.gameObject.name + "', 'LogStatus', 'RequestUserItemList success ' + result.data.length);" + 
			"        for( var i = 0; i < result.data.length; i++ ){" +
			"           kongregateUnitySupport.getUnityObject().SendMessage('" + this.gameObject.name + "', 'LogStatus', 'RequestUserItemList item index ' + i);" + 
			"           kongregateUnitySupport.getUnityObject().SendMessage('" + this.gameObject.name + "', 'LogStatus', 'RequestUserItemList item.identifier ' + result.data[i].identifier);" + 
			"           kongregateUnitySupport.getUnityObject().SendMessage('" + this.gameObject.name + "', 'RestoreKongregatePurchase',  result.data[i].identifier);" +
			"         }" +		
			"       kongregateUnitySupport.getUnityObject().SendMessage('" + this.gameObject.name + "', 'LogStatus', 'RequestUserItemList after FOR LOOP');" + 
			"    }else{" +
			"       kongregateUnitySupport.getUnityObject().SendMessage('" + this.gameObject.name + "', 'LogStatus', 'RequestUserItemList FAIL');" + 
			"    }" +
			"});" 
		);
	}
	
	/// <summary>
	/// Called by the page once initAPI knows the user, and takes the same "id|name|token" form as
	/// OnKongregateUserSignedIn.
	/// </summary>
	public void OnKongregateUserKnown(string userInfoString)
	{
		string[] userInfoArray = userInfoString.Split('|');
		userId = int.Parse(userInfoArray[0]);
		username = userInfoArray[1];
		gameAuthToken = userInfoArray[2];
		
		
		
		string retVal = "kong user: " + username + "\nkong userId: " + userId;
		
		LogStatus(retVal);
		
		Debug.Log(retVal);
		
		// Restores at once for the current user; the login listener registered next makes later
		// sign-ins report back through OnKongregateUserSignedIn.
		RestoreAllPurchases();
		
		
		
		//lets every time a user signs into Kongregate, check for restoring of in-game purchases
		Application.ExternalEval("kongregate.services.addEventListener('login', function(){"
			+ "   var services = kongregate.services;"
			+ "   var params=[services.getUserId(), services.getUsername(), services.getGameAuthToken()].join('|');"
			//send out messages to "ping" Unity
			+ "   kongregateUnitySupport.getUnityObject().SendMessage('"+this.gameObject.name+"', 'OnKongregateUserSignedIn', params);"
		+ "});");
		
		// Set last, so InitializeKongregateAPI takes its restore-only path only after this setup
		// has run.
		isApiLoaded = true;
	}
	
	/// <summary>
	/// Also the target of the page's 'LogStatus' messages sent from the item-list script in
	/// RestoreAllPurchases.
	/// </summary>
	public static void LogStatus(string message)
	{
		status = message;
		UpdateStatusArray();
	}
	
	public void PurchaseKongregateItem(string itemId)
	{
		LogStatus("PurchaseKongregateItem called: " + itemId + " @" + Time.time);
		kongregatePurchaseItemId = itemId;
		//prepares item for purchase on Kongregate
		if(spoofMode)
			OnKongregatePurchaseResultSuccess();
		else {
			// Escapes backslashes first, then single quotes, so the id stays inside the
			// single-quoted script literal; "it's" becomes "it\'s", and the added backslash is not
			// doubled again.
			string safeItemId = itemId == null ? null : itemId.Replace("\\", "\\\\").Replace("'", "\\'");
			
			Application.ExternalEval
			(
				"kongregate.mtx.purchaseItems(['" + safeItemId + "'], function(result){" +
				"   if(result.success){" +
				"       kongregateUnitySupport.getUnityObject().SendMessage('" + this.gameObject.name + "', 'OnKongregatePurchaseResultSuccess',null);" + 
				"    }else{" +
				"       kongregateUnitySupport.getUnityObject().SendMessage('" + this.gameObject.name + "', 'OnKongregatePurchaseResultFailed',null);" +
				"    }" +
				"});"
			);
		}
	}
	
	/// <summary>
	/// Called by the page once per item in the user's list.
	/// </summary>
	public void RestoreKongregatePurchase(string item)
	{
		LogStatus("RestoreKongregatePurchase called: " + item);
		UpdateStatusArray();
		ProcessKongPurchase(item);
	}
	
	public void OnKongregatePurchaseResultSuccess()
	{
		LogStatus("OnKongregatePurchaseResultSuccess called!");
		ProcessKongPurchase(kongregatePurchaseItemId);
		
	}
	
	private void ProcessKongPurchase(string item)
	{
		// Handlers get restored items and new purchases alike, and an item can arrive again on
		// every restore.
		PurchasedEvent(this, item);
	}
	
	public void OnKongregatePurchaseResultFailed()
	{
		kongregatePurchaseItemId = null;
		LogStatus("Purchase failed!");
	}

	public void OnGUI()
	{
		if(showDebug)
		{
			UpdateStatusArray();
			string display = "KONGREGATE: " + isKongregateConnected + " - " + username;
			display +="\n\nStatus: ";
			foreach(string message in statusArray)
				display += message;
			
			// A black copy offset by 2 pixels is drawn before the white text, giving a drop
			// shadow.
			GUI.color = new Color(0,0,0,1);
			GUI.Label(new Rect(2,2,500,500),display);
			GUI.color = new Color(1,1,1,1);
			GUI.Label(new Rect(0,0,500,500),display);
		}
		
	}

	/// <summary>
	/// Shifts every entry down one slot, dropping index 0, and appends the new line; a status equal
	/// to the newest line is skipped, so the per-frame call from OnGUI does not scroll the log.
	/// </summary>
	private static void UpdateStatusArray()
	{
		string message = "\n\t - " + status;
		if(statusArray[statusArray.Length-1]!= message)
		{
			for(int i = 0; i < statusArray.Length-1; i++)
			{
				statusArray[i] = statusArray[i+1];
			}
			statusArray[statusArray.Length-1] = message;
		}
	}

	public static void SubmitStatistic(string stat, int val)
	{
		// Statistics are sent only after initialisation, or at once in spoofMode.
		if (instance.isApiLoaded) {
			Application.ExternalEval("kongregate.stats.submit('" + stat + "', " + val + ");");
		}
	}
}
