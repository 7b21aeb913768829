/*
 * Draws a full-screen loading overlay while visible is true: background, skull, and a row of zero
 * to three dots that changes within each second. Both skull and dots come from sub-rectangles of
 * one texture. Screen centre is taken once in Start.
 */
using UnityEngine;

public sealed class LoadingScreen : MonoSingletonAuto<LoadingScreen>
{
	private Texture skulldot;
	private Texture dot;
	private Texture background;
	
	private int ScreenCenterH;
	private int ScreenCenterV;
	private Vector2 SkullSize = new Vector2(168, 128);
	private Vector2 DotSize = new Vector2(30, 30);

	private Rect SkullUV = new Rect(0.34375f, 0f, 0.65625f, 1f);
	private Rect DotUV = new Rect(0f, 0.765625f, 0.115234375f, 0.23046875f);

	public bool visible = false;
	
	private int dotCount = 1;

	void Start()
	{
		ScreenCenterH = Screen.width/2;
		ScreenCenterV = Screen.height/2;
		
		skulldot = Resources.Load("Textures/loading_skull") as Texture;
		background = Resources.Load("Textures/loading_background") as Texture;
	}
	
	void Update()
	{
		if(visible)
		{
			// The fraction of the second times 10/3, rounded, gives 0 to 3; for example 0.5 gives
			// 1.67, so 2 dots.
			dotCount = Mathf.RoundToInt(((Time.fixedTime - (int)Time.fixedTime)*10)/3);
		}
	}
	   
	void OnGUI()
	{
		if(visible)
		{
			// Starts one and a half dot widths left of centre, 45 px, so three 30 px dots sit
			// centred.
			int leftJustify = ScreenCenterH - (int)(DotSize.x/2.0f + DotSize.x);
			
			GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), background);
			GUI.DrawTextureWithTexCoords(new Rect(ScreenCenterH - (SkullSize.x/2.0f),ScreenCenterV - (SkullSize.y/2.0f) - (10.0f),SkullSize.x,SkullSize.y), skulldot, SkullUV);
			for(int i = 0; i < dotCount; i++)
			{
				GUI.DrawTextureWithTexCoords(new Rect(leftJustify + i*DotSize.x,ScreenCenterV + (SkullSize.y/2.0f),DotSize.x,DotSize.y), skulldot, DotUV);
			}
		}
	}
}
