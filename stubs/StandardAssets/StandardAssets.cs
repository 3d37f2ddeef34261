// Stand-in for Unity Standard Assets: the depth-of-field image effect whose focal length CameraFocus eases, and the
// cross-platform input namespace the game imports without using a member.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class DepthOfField : MonoBehaviour
    {
        public float focalLength = 10f;
    }
}

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager { }
}
