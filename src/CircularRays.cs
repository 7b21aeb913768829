/*
 * Builds a flat fan of alternating wedges around a centre point, then slowly spins it and fades it
 * in. Awake deactivates the object, so Start builds the mesh and an additive material with zero
 * alpha only once something activates it. StartFadeIn then lets Update raise alpha toward
 * TransparencyMax, and Hide stops the fade and sets alpha back to zero.
 */
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CircularRays : MonoBehaviour
{
	public float Radius = 2.0f;
	public int Sections;
	public float TransparencyMax;
	private float fadeInValue;
	
	private bool DoFadeIn;

	void Awake()
	{
		NGUITools.SetActive( this.gameObject, false );
		DoFadeIn = false;
	}
  
    void Start ()
    {
        var indices = new List<int>();
        var listUV = new List<Vector2>();
        var listVertices = new List<Vector3>();
         
        float angleStep = 2*Mathf.PI/Sections;
        
        var meshFilter = (MeshFilter)this.gameObject.GetComponent (typeof(MeshFilter)); 
        var mesh = meshFilter.sharedMesh; 
        if( mesh == null ) 
        {
            meshFilter.mesh = new Mesh(); 
            mesh = meshFilter.sharedMesh; 
        } 
      
        meshFilter.mesh = mesh; 
        mesh.Clear(); 

		listVertices.Add (new Vector3(0,0,0));
		listUV.Add (new Vector2(0,0));

        for(var angle = 0f; angle < 2*Mathf.PI; angle+= angleStep)
        {
		    
			var x=Radius * Mathf.Cos(angle);
			var y=Radius * Mathf.Sin(angle);
     
			listVertices.Add( new Vector3(x,y,0) );
		    listUV.Add (new Vector2(0,0));
        }
		listVertices.Add (listVertices[1]);
		listUV.Add (new Vector2(0,0));
        
        // Triangles join vertex t with t+1, stepping by two, so every other wedge is filled. With
        // eight rim points the list has ten vertices, and t = 0, 2, 4, 6, 8 gives (0,0,1), which
        // has no area, then (0,2,3), (0,4,5), (0,6,7) and (0,8,9). The last one closes on the copy
        // of vertex 1, giving four rays with gaps between them.
        for(var t = 0; t< listVertices.Count-1; t+=2)
        {
          indices.Add(0);
          indices.Add(t);
          indices.Add(t + 1);
        }

        mesh.vertices = listVertices.ToArray(); 
        mesh.triangles = indices.ToArray();
        mesh.uv = listUV.ToArray();
        
        
        this.renderer.material = new Material( Shader.Find("Mobile/Particles/Additive Custom") );
        this.renderer.material.color = new Color(0.5F, 0.5F, 0.0F, 0.0F);
        
        mesh.RecalculateNormals(); 
        mesh.RecalculateBounds(); 
        mesh.Optimize(); 
       
      
     }
     
     public void StartFadeIn()
     {
     	DoFadeIn = true;
     }
     
    public void Hide()
    {
		DoFadeIn = false;
		this.fadeInValue = 0f;
			this.gameObject.renderer.material.color = new Color(
			this.gameObject.renderer.material.color.r,
			this.gameObject.renderer.material.color.g,
			this.gameObject.renderer.material.color.b,
			this.fadeInValue);   
     }

    void Update()
    {
    	// Alpha is rewritten from fadeInValue every frame, so it keeps its value once the fade
    	// stops.
    	this.gameObject.renderer.material.color = new Color(
			this.gameObject.renderer.material.color.r,
			this.gameObject.renderer.material.color.g,
			this.gameObject.renderer.material.color.b,
			this.fadeInValue); 
			
    	if( DoFadeIn && this.fadeInValue < this.TransparencyMax )
    	{
    		// Adds 0.05 per second, so a TransparencyMax of 0.3 takes about six seconds to reach.
    		this.fadeInValue += 0.05f * Time.deltaTime;
			this.gameObject.renderer.material.color = new Color(
					this.gameObject.renderer.material.color.r,
					this.gameObject.renderer.material.color.g,
					this.gameObject.renderer.material.color.b,
					this.fadeInValue);  
    	}
		
		this.gameObject.transform.Rotate(new Vector3(0,0,1), -10.0f * Time.deltaTime );

    }
    
    
     
}
