/*
 * Caches the Camera component on this singleton so others can reach it.
 */
using UnityEngine;

public class NGUICamera : MonoSingleton<NGUICamera>
{
	public Camera myCamera;
	
	void Awake()
	{
		myCamera = camera;
	}
}
