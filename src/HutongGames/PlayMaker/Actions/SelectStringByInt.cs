/*
 * Looks up number in a pair of parallel arrays and stores the matching string, stopping at the
 * first match; when nothing matches, storeString keeps its previous value.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.StateMachine)]
    public class SelectStringByInt : FsmStateAction
    {
        public FsmInt number;

        /// <summary>
        /// strings and numbers are edited as one compound array, so index i pairs strings[i] with
        /// numbers[i].
        /// </summary>
        [CompoundArray("Strings", "String", "Number")]
        public FsmString[] strings;


        public FsmInt[] numbers;

        public FsmString storeString;


        public override void Reset()
        {

        }

        public override void OnEnter()
        {
            for (int i = 0; i < strings.Length; i++)
            {
                if (number.Value == numbers[i].Value)
                {
                    storeString.Value = strings[i].Value;
                    break;
                }
            }
            Finish();
        }
    }
}
