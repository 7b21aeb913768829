using UnityEngine;

public class UVAnimation : MonoBehaviour 
{
	public Vector2 speed;
	
	Material myMaterial;
	Vector2 defaultOffset;

	// Use this for initialization
	void Awake () 
	{
		// Reading .material gives this renderer its own material copy, so the scrolling does not
		// touch other objects.
		myMaterial = GetComponentInChildren<Renderer>().material;
		defaultOffset = myMaterial.mainTextureOffset;
	}

	void OnDestroy()
	{
		// Puts the offset back, then frees this renderer's material copy, which the engine does not
		// free with the object.
		myMaterial.mainTextureOffset = defaultOffset;
		Destroy(myMaterial);
	}
	
	// Update is called once per frame
	void Update () 
	{
	    myMaterial.mainTextureOffset = myMaterial.mainTextureOffset + (Time.deltaTime * speed);
	}
}
