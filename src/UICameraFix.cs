/*
 * Sets the EventSystem drag threshold to 10 pixels, and keeps the camera off for one frame after
 * Start before turning it back on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UICameraFix : MonoBehaviour {

	public Camera camera;

    public static bool enableOpponentCards = true;

    static float lastAlpha = 1.0f;

	CanvasGroup cg;

	// Use this for initialization
	IEnumerator Start () {
        // The EventSystem is looked up only as a direct child named "EventSystem". If no such
        // child exists, this step is skipped.
        Transform eventSys = transform.Find("EventSystem");
        if (eventSys != null){
            eventSys.gameObject.GetComponent<EventSystem>().pixelDragThreshold = 10;
        }

		camera.enabled = false;

		yield return null;

		camera.enabled = true;
	}

	public void Update () 
	{
	}
}
