/*
 * Each frame, eases a depth-of-field focalLength toward the distance of whatever the camera's
 * forward ray hits.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	/// <summary>
	/// Camera focus.
	/// </summary>
    public sealed class CameraFocus: MonoBehaviour
	{
		[SerializeField] private Camera m_camera;
		[SerializeField] private DepthOfField m_depthOfField;
		[SerializeField] private float m_focusDelay;
		
		private void Update()
		{
			Transform cameraTransform = m_camera.transform;
			
			RaycastHit hit;

			if (Physics.Raycast(cameraTransform.position, cameraTransform.forward, out hit))
			{
				// A larger m_focusDelay converges faster. When the ray misses, the focus keeps its
				// last value.
				m_depthOfField.focalLength = Mathf.Lerp( m_depthOfField.focalLength, hit.distance, Time.deltaTime*m_focusDelay );
			}
		}
	}
}
