/*
 * Parses one spreadsheet cell into an int reward and exposes it by index, by column name and as a
 * debug string. A cell that fails to parse is logged and the reward stays 0.
 */
using System;
using System.Globalization;

namespace Google2u
{
    [Serializable]
    public class ResultScreenRewardsRow : IGoogle2uRow
    {
        public int _Reward;
        /// <summary>
        /// The id argument is not used. __Reward is parsed with invariant, any-style number rules,
        /// so " 1,000 " gives 1000, while "abc" or an empty cell logs an error.
        /// </summary>
        public ResultScreenRewardsRow (string __GOOGLEFU_ID, string __Reward)
        {
            int _temp_Reward;
            if (int.TryParse(__Reward, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_Reward))
            {
                this._Reward = _temp_Reward;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _Reward string: " + __Reward + " to int");
            };
        }
        public int Length
        {
            get
            {
                return 1;
            }
        }
        public string this[int i]
        {
            get
            {
                return GetStringDataByIndex(i);
            }
        }
        /// <summary>
        /// Only index 0 is mapped, matching a Length of 1; any other index returns an empty string.
        /// </summary>
        public string GetStringDataByIndex(int index)
        {
            string returnValue = string.Empty;
            switch(index)
            {
                case 0:
                {
                    returnValue = this._Reward.ToString();
                    break;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Only the exact name "_Reward" matches; any other ID, including null, gives string.Empty.
        /// </summary>
        public string GetStringData(string colID)
        {
            string returnValue = string.Empty;
            switch(colID)
            {
                case "_Reward":
                {
                    returnValue = this._Reward.ToString();
                    break;
                }
            }
            return returnValue;
        }
        public override string ToString()
        {
            string returnvalue = string.Empty;
            returnvalue = returnvalue + "{_Reward : " + this._Reward.ToString() + "} ";
            return returnvalue;
        }
    } //End of class: ResultScreenRewardsRow
} //End of namespace: Google2u
