/*
 * Shows a whole-second countdown as sprite digits. Each digit is a stroke sprite tinted with the
 * given color plus an untinted fill sprite. Index 0 of the digit lists is the ones place, index 1
 * the tens place, and so on.
 */
using UnityEngine;
using System.Collections.Generic;
public class Timer : MonoSingleton<Timer>
{
	public List<UISprite> counterStrokes;
	
	public List<UISprite> counterFills;
	
	public string[] kNumberStroke;
	
	public string[] kNumberFill;
	private void Awake()
	{
		MonoSingleton<Timer>.DoesInstanceExist();
		NGUITools.SetActive(base.gameObject, false);
	}
	private void UpdateNumber(UISprite countStroke, UISprite countFill, int numberValue, Color color)
	{
		countStroke.enabled = true;
		countStroke.spriteName = this.kNumberStroke[numberValue];
		countStroke.color = color;
		countStroke.MakePixelPerfect();
		countFill.enabled = true;
		countFill.spriteName = this.kNumberFill[numberValue];
		countFill.MakePixelPerfect();
	}
	public void Show(float time, Color color)
	{
		// Time rounds up, and digits are shown only up to the highest nonzero place. Example: 12.4
		// becomes 13, showing 3 at index 0 and 1 at index 1; 7.2 becomes 8, showing 8 and hiding
		// the tens place.
		int seconds = Mathf.CeilToInt(time);
		string digits = seconds.ToString().PadLeft(2);
		int placeValue = 1;
		for (int i = 0; i < this.counterFills.Count; i++)
		{
			bool showDigit = seconds / placeValue > 0;
			NGUITools.SetActive(this.counterStrokes[i].gameObject, showDigit);
			NGUITools.SetActive(this.counterFills[i].gameObject, showDigit);
			if (showDigit && digits.Length > i)
			{
				int numberValue = int.Parse(digits.Substring(this.counterFills.Count - 1 - i, 1));
				this.UpdateNumber(this.counterStrokes[i], this.counterFills[i], numberValue, color);
			}
			placeValue *= 10;
		}
		// With zero seconds no place passes the test above, so the ones digit is forced on as 0.
		if (seconds == 0)
		{
			NGUITools.SetActive(this.counterStrokes[0].gameObject, true);
			NGUITools.SetActive(this.counterFills[0].gameObject, true);
			this.UpdateNumber(this.counterStrokes[0], this.counterFills[0], 0, color);
		}
		NGUITools.SetActive(base.gameObject, true);
	}
	public void Hide()
	{
		NGUITools.SetActive(base.gameObject, false);
	}
}
