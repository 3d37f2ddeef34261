using UnityEngine;
#if !UNITY_WEBGL
using Firebase.Database;
#endif

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    public class ShowSeasonInfo : FsmStateAction
    {
        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            if (FirebaseHandler.ThisSeasonInfo != null && PopupHandler.singleton.seasonInfoHandler != null)
            {
                PopupHandler.singleton.seasonInfoHandler.Display();
            }

            Finish();
        }
    }
}
