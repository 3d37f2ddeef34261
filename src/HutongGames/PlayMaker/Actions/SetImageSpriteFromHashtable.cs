/*
 * Assigns a sprite read from a named hashtable proxy on the data object to the Image on the owner
 * or chosen game object, then finishes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Easy Save 2 Extras")]
    public class SetImageSpriteFromHashtable : FsmStateAction
    {
        public FsmOwnerDefault gameObject;
        public FsmGameObject dataObject;
        public FsmString hashtableReference;
        public FsmString hashtableKey;

        public override void Reset()
        {
            base.Reset();


        }

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
            // The proxies are read directly from the given data object rather than through a name
            // lookup.
            PlayMakerHashTableProxy[] proxies = dataObject.Value.GetComponents<PlayMakerHashTableProxy>();
            PlayMakerHashTableProxy currentProxy = null;
            foreach (PlayMakerHashTableProxy proxy in proxies)
            {
                if (proxy.referenceName == hashtableReference.Value)
                {
                    currentProxy = proxy;
                    // The first proxy whose reference name matches wins.
                    break;
                }
            }
            // The stored value is cast to Sprite, so the hashtable entry must hold a Sprite or
            // null.
            go.GetComponent<Image>().sprite = (Sprite)currentProxy.hashTable[hashtableKey.Value];


            Finish();
        }
    }
}
