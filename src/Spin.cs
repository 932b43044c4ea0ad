/*
 * Rotates its transform every frame about the chosen local axis at speed degrees per second,
 * scaled by the frame time.
 */
using UnityEngine;

public class Spin : MonoBehaviour {
    public float speed = 20.0f;
    
	public enum eAxis
	{
		X,
		Y,
		Z
	}
	public eAxis axis = eAxis.Y;

	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		switch (axis)
		{
			case eAxis.X : transform.Rotate(Time.deltaTime* speed, 0,0); break; 
			case eAxis.Y : transform.Rotate(0, Time.deltaTime* speed,0); break;
			case eAxis.Z : transform.Rotate(0,0, Time.deltaTime* speed); break;  
		}
	}
}
