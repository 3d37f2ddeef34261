/*
 * Relays a plate change to every PlayMakerFSM on this object as PLATECHANGED.
 */
using UnityEngine;


public class CarVisualsHandler : MonoBehaviour {
	public void PlateValueChange() {
		foreach (PlayMakerFSM fsm in gameObject.GetComponents<PlayMakerFSM>()) {
			fsm.SendEvent ("PLATECHANGED");
		}
	}
}
