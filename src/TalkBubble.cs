/*
 * Cycles a child TextMesh through textArray, showing each string word-wrapped for
 * textDisplayDuration seconds and then looping back to the first.
 */
using UnityEngine;

public class TalkBubble : MonoBehaviour {
	public string[] textArray = new string[] {"I have nothing to say!"};
	public float textDisplayDuration = 3.0f;
	public int textWrapLimit = 25;
	public Color textColor = Color.black;

	private TextMesh bubbleText;

	private int currentText;
	private float textDisplayStartTime;

	// Use this for initialization
	void Awake()
	{
		bubbleText = transform.FindChild("BubbleText").GetComponent<TextMesh>();
		bubbleText.color = textColor;
		textDisplayStartTime = Time.time;
	}

	// Update is called once per frame
	void Update()
	{
		// The index may pass the end when it is advanced below and is wrapped here on the next
		// frame, e.g. two strings at 3 s each repeat every 6 s.
		if (currentText >= textArray.Length)
		{
			currentText = 0;
		}

		bubbleText.text = AltaNix.Utilities.WrapText(textArray[currentText], textWrapLimit);

		if (Time.time > textDisplayStartTime + textDisplayDuration)
		{
			textDisplayStartTime = Time.time;
			currentText++;
		}
	}
}
