/*
 * Makes a GUITexture, GUIText or TextMesh blink by rewriting the alpha of its color every frame.
 * The alpha comes from the current position within a repeating cycle of flashInterval seconds. In
 * the first half of the cycle the alpha rises, and in the second half it falls. With softFade off,
 * it switches hard between fully shown and hidden.
 */
using UnityEngine;

public class FlashText : MonoBehaviour {
	public bool	flashWhilePaused;
	public bool softFade=true;
	public float flashInterval=2.0f;
	
	// Update is called once per frame
	void Update () {
	
		// curPt is the position within the cycle, in [0, flashInterval). Time.time stops while the
		// time scale is zero, so realtimeSinceStartup is used instead when the text must flash
		// during a pause.
		float curPt=Time.time%flashInterval;
		
		if(flashWhilePaused)
			curPt=Time.realtimeSinceStartup%flashInterval;

		TextMesh tm=GetComponent<TextMesh>();
		
		// The second half of the cycle fades out.
		if(curPt>flashInterval/2.0f)
		{
			Color col=Color.white;
			
			// Only one target is read and written, checked in this order: GUITexture, then
			// GUIText, then the TextMesh renderer's material. If none is present, the color stays
			// white and is written nowhere.
			if(GetComponent<GUITexture>())
				col=GetComponent<GUITexture>().color;
			else if(GetComponent<GUIText>())
				col=GetComponent<GUIText>().color;
			else if(tm)
				col=tm.GetComponent<Renderer>().material.color;
			
			// For example, with interval 2 and curPt 1.5 the alpha is (0.5/2)*2 = 0.5, reaching 0
			// at the end of the cycle.
			if(softFade)
				col.a=((flashInterval-curPt)/flashInterval)*2.0f;
			else
				col.a=0.0f;
				
			if(GetComponent<GUITexture>())
				GetComponent<GUITexture>().color=col;
			else if(GetComponent<GUIText>())
				GetComponent<GUIText>().color=col;
			else if(tm)
				tm.GetComponent<Renderer>().material.color=col;
		}
		else
		{
			Color col=Color.white;

			if(GetComponent<GUITexture>())
				col=GetComponent<GUITexture>().color;
			else if(GetComponent<GUIText>())
				col=GetComponent<GUIText>().color;
			else if(tm)
				col=tm.GetComponent<Renderer>().material.color;
						
			// The alpha mirrors the fade-out: curPt 0.5 of 2 gives 0.5, and it reaches 1 at the
			// midpoint.
			if(softFade)
				col.a=(curPt/flashInterval)*2.0f;
			else
				col.a=1.0f;

			if(GetComponent<GUITexture>())
				GetComponent<GUITexture>().color=col;
			else if(GetComponent<GUIText>())
				GetComponent<GUIText>().color=col;
			else if(tm)
				tm.GetComponent<Renderer>().material.color=col;
		}
	}
}
