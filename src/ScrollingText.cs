/*
 * Draws credits-style text blocks with immediate-mode GUI, scrolling them across a virtual screen
 * 1280 units wide whose height follows the real aspect ratio. Each OnGUI advances startingOffset
 * by speed per second and wraps it to 0 once all blocks plus two gaps have passed. Blocks are
 * spaced spaceBetweenTextBlocks apart and drawn in reverse order, so textArray[0] leads. Optional
 * fade-out, green-channel colour cycling and a drop shadow apply per block.
 */
using UnityEngine;

public class ScrollingText : MonoBehaviour
{
	void OnGUI()
	{
		// Width is always 1280 virtual units and height matches the aspect, e.g. a 1920x1080
		// screen gives 720.
		virtualHeight = (float)Screen.height/Screen.width * virtualWidth;
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Screen.width / virtualWidth, Screen.height/virtualHeight, 1));
		
		GUIStyle style = new GUIStyle();
		style.font = creditsFont;
		
		startingOffset += Time.deltaTime * speed;
		if (startingOffset > (textArray.Length+2) * spaceBetweenTextBlocks)
			startingOffset = 0;
		for (int i=0;i<textArray.Length;i++)
		{
			
			GUIStyle darkColorTextLookStyle = GUI.skin.GetStyle("Label");
			darkColorTextLookStyle.alignment = TextAnchor.MiddleCenter;
			GUIContent content = new GUIContent(textArray[textArray.Length-i-1]);
			Vector2 contentSize = GUI.skin.label.CalcSize(content);
			
			// Position along the scroll axis. Example: with 3 blocks, spacing 800 and offset 0,
			// the blocks sit at -2400, -1600 and -800, all off-screen at first.
			float blockLocation = textArray.Length * -spaceBetweenTextBlocks + i * spaceBetweenTextBlocks
				+ startingOffset;
			
			GUI.skin.font = creditsFont;
			
			
			float colorAlpha = 1;
			// A fadeOutLocationStart of 0 disables fading. Otherwise alpha falls from 1 to 0 as
			// position over axis size goes from start to end, e.g. with start 0.8 and end 1, a
			// position of 0.9 gives 0.5.
			if (fadeOutLocationStart != 0)
			{
				
				float widthHeight = scrollMode == ScrollMode.Horizontal ? virtualWidth : virtualHeight;
				float relativePosition = blockLocation / widthHeight;
				if (relativePosition >= fadeOutLocationEnd)
					colorAlpha = 0;
				else if (relativePosition > fadeOutLocationStart)
				{
					float fadeRange = fadeOutLocationEnd-fadeOutLocationStart;
					colorAlpha = 1-((relativePosition - fadeOutLocationStart)/fadeRange);
				}
			}
			
			float colorGreenness = 1;
			float colorBlueness = 1;
			if (cycleColor)
			{
				// Green follows a sine of the position and repeats every fifth of the virtual
				// width; red stays 1 and blue 0.
				colorGreenness = Mathf.Sin(10.0f * (blockLocation/virtualWidth) * 180.0f * Mathf.Deg2Rad);
				colorBlueness = 0;
			}
			
			GUI.color = new Color(1, colorGreenness, colorBlueness, colorAlpha);
			if (scrollMode == ScrollMode.Horizontal)
			{
				// location places the block across the other axis as a 0..1 fraction, centred on
				// the text's size.
				Rect rect = new Rect(virtualWidth - blockLocation - contentSize.x/2, virtualHeight*location-contentSize.y/2, contentSize.x, contentSize.y);
                if (shadow)
				{
					Color guiCol = GUI.color;
					// The shadow is drawn 2 units down-right in black; the rect then moves back 4,
					// so the main text sits 2 units up-left of its unshadowed spot.
					rect.x += 2;
					rect.y += 2;
					GUI.color = new Color(0, 0, 0, GUI.color.a);
					GUI.Label(rect, textArray[textArray.Length-i-1], darkColorTextLookStyle);
					rect.x -= 4;
					rect.y -= 4;
					GUI.color = guiCol;
				}
				GUI.Label(rect, textArray[textArray.Length-i-1], darkColorTextLookStyle);
			}
			else
			{
				// vertical scroll tick
				Rect rect = new Rect(virtualWidth*location -contentSize.x/2, virtualHeight - blockLocation-contentSize.y/2, contentSize.x, contentSize.y);
				if (shadow)
				{
					Color guiCol = GUI.color;
					rect.x += 2;
					rect.y += 2;
					GUI.color = new Color(0, 0, 0, GUI.color.a);
					GUI.Label(rect, textArray[textArray.Length-i-1], darkColorTextLookStyle);
					rect.x -= 4;
					rect.y -= 4;
					GUI.color = guiCol;
				}
				GUI.Label(rect, textArray[textArray.Length-i-1], darkColorTextLookStyle);
			}
			
		}
		
	}
	
	public enum ScrollMode { Horizontal, Vertical }
	public ScrollMode scrollMode;
	
	public string[] textArray;
	
	public float startingOffset;
	
	public float speed = 100;
	
	public int spaceBetweenTextBlocks = 800;
	
	public Font creditsFont;
	
	public bool shadow;
	
	public bool cycleColor = true;
	
	float virtualWidth = 1280;
	float virtualHeight = 720;
	
	public float location;
	public float fadeOutLocationStart;
	public float fadeOutLocationEnd;
}
