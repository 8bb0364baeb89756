/*
 * Runs a timed dialog scene. Start spawns the background and each character with a hidden
 * TalkBubble child. After startDelay, FixedUpdate shows one dialog line at a time in the speaking
 * character's bubble and hides the rest. Each line stays for textDisplayDuration before the index
 * advances. At the end the dialog either restarts or fades to nextSceneToLoad.
 */
using UnityEngine;

public class DialogController : MonoBehaviour {
	
	[System.Serializable]
	public class Character
	{
		public GameObject characterPrefab;
		public Vector3 position;
		public Vector3 rotation;
		public bool oscillate = true;
	}
	
	[System.Serializable]
	public class Dialog
	{
		public int characterIndex;
		public string text;
		public GameObject objectToActivate;
	}
	
	public Character[] characters;
	public Dialog[] dialogArray;
	public float textDisplayDuration = 3;
	public float startDelay = 3;
	public TalkBubble talkBubble;
	
	public bool loopDialog;
	
	public GameObject backgroundPrefab;
	public string nextSceneToLoad;
	
	private int currentDialog;
	private float textDisplayStartTime;

	public bool isFinished
	{
		get 
		{
			// Turns true once the index passes the last line. With loopDialog, a later FixedUpdate
			// resets it to 0.
			return currentDialog >= dialogArray.Length;
		}
	}
	// Use this for initialization
	void Start () {
		// instantiate background
		if (backgroundPrefab)
		{
			Instantiate(backgroundPrefab);
		}
		
		// instantiate character prefabs
		foreach (Character character in characters)
		{
			// The prefab field is replaced by the spawned instance, and all later lookups go
			// through it.
			character.characterPrefab = Instantiate(character.characterPrefab, character.position, Quaternion.identity) as GameObject;
			character.characterPrefab.transform.eulerAngles = character.rotation;
			// add talk bubble
			GameObject bubble = Instantiate(talkBubble.gameObject);
			bubble.transform.position = character.position;
			if (character.characterPrefab.GetComponent<Collider>())
			{
				// bounds.max.y is a world height: the bubble sits at the collider's top.
				bubble.transform.position = new Vector3(character.position.x,character.characterPrefab.GetComponent<Collider>().bounds.max.y,character.position.z);
			}
			bubble.transform.parent = character.characterPrefab.transform;
			// Start and FixedUpdate find the bubble again by this name.
			bubble.name = "TalkBubble";
		}
		
		textDisplayStartTime = Time.time;
		
		foreach (Character c in characters)
		{
			c.characterPrefab.transform.Find("TalkBubble").gameObject.SetActive(false);
		}
	}
	
	void LoadNextScene()
	{
		SceneTransitionManager.StartFadeToNextScreen( nextSceneToLoad, false );
	}
	void FixedUpdate () {
		if (Time.time < textDisplayStartTime+startDelay)
		{
			return;	// still in start delay period
		}
		
		if (currentDialog >= dialogArray.Length)
		{
			if (loopDialog)
			{
				currentDialog = 0;
			}
			else
			{
				LoadNextScene();
				return;
			}
		}
		
		foreach (Character c in characters)
		{
			c.characterPrefab.transform.Find("TalkBubble").gameObject.SetActive(false);
		}
		// characterIndex picks from characters: index 1 speaks through the second spawned
		// character.
		GameObject character = characters[dialogArray[currentDialog].characterIndex].characterPrefab;
		
		TalkBubble talkBubble = character.transform.FindChild("TalkBubble").GetComponent<TalkBubble>();
		talkBubble.gameObject.SetActive(true);
		// Only the bubble's first text slot is replaced.
		talkBubble.textArray[0] = dialogArray[currentDialog].text;
		if (dialogArray[currentDialog].objectToActivate)
		{
			dialogArray[currentDialog].objectToActivate.SetActive(true);
		}
		
		// textDisplayStartTime stays startDelay before the line's start, so the delay is waited
		// once and each line lasts textDisplayDuration.
		if (Time.time-startDelay > textDisplayStartTime+textDisplayDuration)
		{
			// With startDelay 3, duration 3 and Start at time 0, the first line shows from time 3
			// and advances once time passes 6. The stored value is then about 3, so the next line
			// advances after 9.
			textDisplayStartTime = Time.time-startDelay;
			currentDialog++;
		}
	}
	
	public void Skip()
	{
		LoadNextScene();
	}
}
