/*
 * Shows the general popup with a character sprite taken from a hashtable proxy on the data object,
 * plus the name, role, header, content and button texts and eventObject.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("BangerRacing Functions")]
    [Tooltip("Shows the popup")]
    public class ShowPopup : FsmStateAction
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
            Sprite characterSprite = null;
            // The data object is found again by its name with GameObject.Find before its proxies
            // are read.
            PlayMakerHashTableProxy[] proxies = GameObject.Find(dataObject.Value.name).GetComponents<PlayMakerHashTableProxy>();
            foreach (PlayMakerHashTableProxy proxy in proxies)
            {
                if (proxy.referenceName == characterSpriteHashTable.Value)
                {
                    // Only the first proxy with a matching reference name is read; if none
                    // matches, characterSprite stays null and null is passed on.
                    characterSprite = (Sprite)proxy.hashTable[characterSpriteName.Value];
                    break;
                }
            }

            PopupHandler.singleton.generalPopup.Display(characterSprite, characterNameText.Value, characterRoleText.Value, headerText.Value, contentText.Value, button1Text.Value, eventObject.Value);

            Finish();
        }
    }
}
