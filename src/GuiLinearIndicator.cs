/*
 * Draws a texture as a partly filled bar using immediate-mode GUI. A GUI group clips it to
 * percentageToDraw of its length in the chosen direction. Sizes and offsets are given for a
 * 1280-wide or 800-high reference screen and scaled to the current one.
 */
using UnityEngine;

public class GuiLinearIndicator : MonoBehaviour {
	public enum IndicatorDirection
	{
		LeftToRight,
		RightToLeft,
		TopToBottom,
		BottomToTop		
	}
	
	public IndicatorDirection direction;
	
	// The texture that will be drawn as the indicator
	public Texture	indicatorTexture;
 
	// The percentage of the indicator that's actually drawn on screen
	public float	percentageToDraw = 1.0f;
	
	// Offset from the upper-left corner of the screen
	public float	offsetX = 0.0f;
	public float	offsetY = 0.0f;
	
	public Color	color = new Color(1, 1, 1, 1);
	
	public float	textureScale=0.25f;

	public bool 	scaleToScreenWidth = true;

	void OnGUI() {		
		// The clamped value is written back into the field.
		percentageToDraw = Mathf.Clamp(percentageToDraw, 0f, 1f);
		
		// For example, a 640-wide screen gives appScale 0.5. With textureScale 0.25 the scale is
		// 0.125, so a 512-wide texture draws 64 px wide.
		float appScale = (Screen.width / 1280f) * 1f;
		
		// Are we scaling in the Y?
		if(!scaleToScreenWidth)
			appScale = (Screen.height / 800f) * 1f;
		
		float scale=textureScale*appScale;
					
		float x = offsetX*appScale;
		float y = offsetY*appScale;
		float w = indicatorTexture.width*scale;
		float h = indicatorTexture.height*scale;
		
		if(direction==IndicatorDirection.LeftToRight)
		{
			GUI.BeginGroup(new Rect(x, y, percentageToDraw*w, h));
		}
		else if(direction==IndicatorDirection.RightToLeft)
		{
			// The group moves right by the unfilled part while the texture moves left by the same
			// amount, so the bar stays anchored at its right edge. With w 64 and 0.25, the group
			// starts at x+48, is 16 wide, and shows the texture's rightmost 16 px.
			GUI.BeginGroup(new Rect(x+((1.0f-percentageToDraw)*w), y, percentageToDraw*w, h));
		}
		else if(direction==IndicatorDirection.TopToBottom)
		{
			GUI.BeginGroup(new Rect(x, y, w, percentageToDraw*h));
		}
		else if(direction==IndicatorDirection.BottomToTop)
		{
			// The group starts at the unfilled height. The texture drawn at the matching negative
			// y keeps its bottom at y+h, so only the bottom portion shows.
			GUI.BeginGroup(new Rect(x, y+((1.0f-percentageToDraw)*h), w, h));
		}		
	
		GUI.color = color;
		
		if(direction==IndicatorDirection.LeftToRight)
		{
			GUI.DrawTexture(new Rect(0, 0, w, h), indicatorTexture);
		}	
		else if(direction==IndicatorDirection.RightToLeft)
		{
			GUI.DrawTexture(new Rect(-((1.0f-percentageToDraw)*w), 0, w, h), indicatorTexture);
		}
		else if(direction==IndicatorDirection.TopToBottom)
		{
			GUI.DrawTexture(new Rect(0, 0, w, h), indicatorTexture);
		}
		else if(direction==IndicatorDirection.BottomToTop)
		{
			GUI.DrawTexture(new Rect(0, -((1.0f-percentageToDraw)*h), w, h), indicatorTexture);
		}
		GUI.EndGroup();
	}
}
