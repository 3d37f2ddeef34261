// Stand-in for PlayMaker's components: PlayMakerFSM (a state machine on a GameObject; here it keeps its
// local variables and logs every event it receives as its input), PlayMakerGlobals (the global variables)
// and the uGUI add-on's PlayMakerUGuiComponentProxy (sends its custom event to the target's FSMs when its
// Button is clicked).
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    Fsm fsm;
    public Fsm Fsm { get { if (fsm == null) fsm = new Fsm { Owner = this }; return fsm; } }
    public string FsmName { get { return Fsm.Name; } set { Fsm.Name = value; } }
    public FsmVariables FsmVariables { get { return Fsm.Variables; } }
    public IReadOnlyList<string> receivedEvents { get { return Fsm.events; } }

    public void SendEvent(string eventName)
    {
        if (enabled && gameObject.activeInHierarchy)
            Fsm.Event(eventName);
    }

    public static void BroadcastEvent(string fsmEventName)
    {
        List<PlayMakerFSM> fsms = new List<PlayMakerFSM>();
        foreach (GameObject go in EngineLoop.AllObjects())
            fsms.AddRange(go.GetComponents<PlayMakerFSM>());
        foreach (PlayMakerFSM f in fsms)
            f.SendEvent(fsmEventName);
    }
}

public class PlayMakerGlobals
{
    static PlayMakerGlobals instance;
    public static PlayMakerGlobals Instance { get { if (instance == null) instance = new PlayMakerGlobals(); return instance; } }
    public FsmVariables Variables { get; } = new FsmVariables();
    public static void Reset() { instance = null; }
}

public class PlayMakerUGuiComponentProxy : MonoBehaviour
{
    public class FsmEventSetup
    {
        public GameObject gameObject;
        public string customEventName;
    }

    public FsmEventSetup fsmEventSetup = new FsmEventSetup();

    void Start()
    {
        UnityEngine.UI.Button button = GetComponent<UnityEngine.UI.Button>();
        if (button != null)
            button.onClick.AddListener(() =>
            {
                foreach (PlayMakerFSM f in (fsmEventSetup.gameObject != null ? fsmEventSetup.gameObject : gameObject).GetComponents<PlayMakerFSM>())
                    f.SendEvent(fsmEventSetup.customEventName);
            });
    }
}
