/*
 * Estimates frame rate by counting frames in each tenth-second window and multiplying by ten, so 6
 * frames shows 60.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
	int frameCount = 0;
	float nextUpdate = 0;
	float fps = 0;
	float updateRate = 10;  // ten updates per second
	
	void Update()
	{
		frameCount++;
		if(Time.time > nextUpdate)
		{
			nextUpdate = Time.time + 1.0f/updateRate;
			fps = frameCount * updateRate;
			frameCount = 0;
		}
	}
	
	void OnGUI()
	{
		GUI.Label(new Rect(0, Screen.height - 20, 100, 20), "FPS: "+fps);
	}
}
