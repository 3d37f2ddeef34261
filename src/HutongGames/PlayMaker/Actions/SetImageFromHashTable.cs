/*
 * On entry, finds the hashtable proxy whose reference name matches, reads the object stored under
 * key, casts it to Sprite and assigns it to the Image component on imageObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.GUI)]
    [Tooltip("Assign a sprite loaded from hashtable to an image")]
    public class SetImageFromHashTable : FsmStateAction
    {
        public FsmGameObject dataObject;
        public FsmGameObject imageObject;
        public FsmString reference;
        public FsmString key;

        public override void Reset()
        {
            base.Reset();


        }

        public override void OnEnter()
        {
            // The data object's name is passed to GameObject.Find, which returns an active object
            // carrying that name.
            PlayMakerHashTableProxy[] proxies = GameObject.Find(dataObject.Value.name).GetComponents<PlayMakerHashTableProxy>();
            foreach (PlayMakerHashTableProxy proxy in proxies)
            {
                // Only the first proxy with a matching reference name is used; if none matches,
                // the image is left unchanged.
                if (proxy.referenceName == reference.Value)
                {
                    imageObject.Value.GetComponent<Image>().sprite = (Sprite)proxy.hashTable[key.Value];
                    break;
                }
            }
            Finish();
        }
    }
}
