/*
 * Activates the icon at start only if the saved bronze, silver or gold key count reaches 30, 10 or
 * 3; missing counts read as 0.
 */
using UnityEngine;

public class CardsNotificationIconHandler : MonoBehaviour {

	// Use this for initialization
	void Start () {
        gameObject.SetActive(FTUEHandler.Load<int>("bronzeKeys", 0) >= 30 || FTUEHandler.Load<int>("silverKeys", 0) >= 10 || FTUEHandler.Load<int>("goldKeys", 0) >= 3);
    }
}
