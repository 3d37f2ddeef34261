/*
 * Waits delay seconds of real time, unaffected by time scale, then deactivates its GameObject and
 * removes itself.
 */
using System.Collections;
using UnityEngine;

public class DelayedDisable : MonoBehaviour
{
    public float delay;

    IEnumerator Start()
    {
        float t = Time.realtimeSinceStartup;
        while (t + delay > Time.realtimeSinceStartup)
        {
            yield return null;
        }

        gameObject.SetActive(false);
        GameObject.Destroy(this);
    }
}
