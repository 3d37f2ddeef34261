// Stand-in for Amplify Motion's per-object motion-blur component: the game only adds it to renderers, and a console
// host draws no motion blur, so the component carries no state.
using UnityEngine;

public class AmplifyMotionObject : MonoBehaviour { }
