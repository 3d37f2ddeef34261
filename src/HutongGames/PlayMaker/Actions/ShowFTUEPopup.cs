/*
 * Builds the first-time-user popup: it fetches the character sprite from a named hashtable proxy
 * on the data object. It then passes that sprite, together with the name, role, header, content
 * and button texts and eventObject, to the FTUE popup.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    [Tooltip("Shows the ftue popup")]
    public class ShowFTUEPopup : FsmStateAction
    {
        public FsmGameObject dataObject;

        public FsmString characterSpriteHashTable;
        public FsmString characterSpriteName;

        public FsmString characterNameText;
        public FsmString characterRoleText;
        public FsmString headerText;
        public FsmString contentText;
        public FsmString button1Text;
        public FsmGameObject eventObject;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            // Stays null when no proxy has the reference name, in which case null is passed to the
            // popup.
            Sprite characterSprite = null;
            PlayMakerHashTableProxy[] proxies = GameObject.Find(dataObject.Value.name).GetComponents<PlayMakerHashTableProxy>();
            foreach (PlayMakerHashTableProxy proxy in proxies)
            {
                if (proxy.referenceName == characterSpriteHashTable.Value)
                {
                    // The first matching proxy is used, and its stored value is cast to Sprite.
                    characterSprite = (Sprite)proxy.hashTable[characterSpriteName.Value];
                    break;
                }
            }

            PopupHandler.singleton.ftuePopup.Display(characterSprite, characterNameText.Value, characterRoleText.Value, headerText.Value, contentText.Value, button1Text.Value, eventObject.Value);


            Finish();
        }
    }
}
