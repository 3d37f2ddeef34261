/*
 * Spins the renderer's material by writing a Y-axis rotation matrix to its _Rotation shader
 * property every frame.
 */
using UnityEngine;

public class SetRotation : MonoBehaviour
{
	public int angle = 30;
	public float speed = 2;

	void Start ()
	{
	}

	void Update ()
	{
		// The angle in degrees grows with time, so speed 2 turns 2 degrees per second.
		Quaternion rot = Quaternion.Euler(0, Time.time * speed, 0);
		Matrix4x4 lrot=new Matrix4x4();                
		lrot.SetTRS(Vector3.zero, rot, Vector3.one);
		GetComponent<Renderer>().material.SetMatrix("_Rotation", lrot);
	}
}
