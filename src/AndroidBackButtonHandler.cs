using UnityEngine;

[RequireComponent (typeof(PlayMakerUGuiComponentProxy))]
public class AndroidBackButtonHandler : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		if(Input.GetKey(KeyCode.Escape)){
			PlayMakerUGuiComponentProxy ep = GetComponent<PlayMakerUGuiComponentProxy>();
			PlayMakerFSM[] fsms = ep.fsmEventSetup.gameObject.GetComponents<PlayMakerFSM>();
			foreach(var sm in fsms){
				sm.SendEvent(ep.fsmEventSetup.customEventName);
			}
			Destroy(this);
		}
	}
}
