/*
 * Holds test music and sound item names, but destroys its own GameObject as soon as it wakes.
 */
using UnityEngine;

public class AudioTest : MonoBehaviour 
{
	public string musicItemName = "TestMusic";
	public string soundItemName = "TestSound";
	
	void Awake()
	{
		Destroy(this.gameObject);
	}
}
