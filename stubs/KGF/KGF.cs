// Stand-in for the KGF (Kolmar Game Framework) utilities and orbit camera the game uses: an in-place shuffle and
// the orbit camera's field of view, passed to the Camera on the same object or its children.
using System.Collections.Generic;
using UnityEngine;

public static class KGFUtility
{
    public static void Shuffle<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T t = list[i];
            list[i] = list[j];
            list[j] = t;
        }
    }
}

public class KGFOrbitCam : MonoBehaviour
{
    public class CameraSettings
    {
        internal KGFOrbitCam owner;
        float fieldOfView = 60f;

        public float itsFieldOfView
        {
            get { return fieldOfView; }
            set
            {
                fieldOfView = value;
                Camera cam = owner.GetComponentInChildren<Camera>();
                if (cam != null) cam.fieldOfView = value;
            }
        }
    }

    public CameraSettings itsCamera;
    public KGFOrbitCam() { itsCamera = new CameraSettings { owner = this }; }
}
