/*
 * Copies the base camera's field of view onto this camera every frame.
 */
using UnityEngine;

public class CameraSync : MonoBehaviour
{
	public Camera baseCam;
	public Camera thisCam;

	private void Update() {
		thisCam.fov = baseCam.fov;
	}
}
