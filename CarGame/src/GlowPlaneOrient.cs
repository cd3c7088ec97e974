/*
 * Turns this object every frame to face the assigned camera, falling back to the main camera when
 * none is set, and writes a colour to its first child's material.
 */
using UnityEngine;

public class GlowPlaneOrient : MonoBehaviour {
    public Camera m_Camera;
 
    void Start ()
    {
      if(!m_Camera){
        m_Camera = Camera.main;
      }  
    }
   
    void Update ()
    {
	  // Looking along the reversed camera forward with the camera's up vector keeps the plane
	  // turned toward the view and upright on screen.
	  transform.rotation =  Quaternion.LookRotation(-m_Camera.transform.forward, m_Camera.transform.up);
      float camDist = (m_Camera.transform.position - transform.position).sqrMagnitude;
      transform.GetChild(0).renderer.material.color = new Color(0,0,0,camDist*0);
    }	
}
