/*
 * Turns one row of string cells into typed opponent data and hands it back as text. The
 * constructor parses numeric cells as invariant-culture ints and trims text cells; a cell that
 * fails to parse is logged and its field keeps 0. Afterwards the row is read by column position
 * through the indexer and GetStringDataByIndex, by column name through GetStringData, or as one
 * summary string through ToString. These readers, Length and the constructor cover the same 22
 * fields in the same order, so a column that is added or moved must be changed in all of them.
 */
using System;
using System.Globalization;

namespace Google2u
{
    /// <summary>
    /// Marked serializable, and all data sits in public fields, so serializers that work on public
    /// fields can store a whole row without extra code.
    /// </summary>
    [Serializable]
    public class OpponentsRow : IGoogle2uRow
    {
        /// <summary>
        /// The fields are listed in column order: position 0 is _Position and position 21 is
        /// _CardPassiveLevel. GetStringDataByIndex follows this same order.
        /// </summary>
        public int _Position;
        public string _Name;
        public string _Avatar;
        public int _Skill;
        public int _Tier;
        public int _EngineUpgrade;
        public int _GearboxUpgrade;
        public int _TiresUpgrade;
        public int _ExhaustUpgrade;
        public int _TurboUpgrade;
        public string _Vehicle;
        public string _PrimaryPaint;
        public string _CaliperPaint;
        public string _Rims;
        public int _RideHeight;
        public int _RankingRaceReward;
        public string _CardActive1;
        public int _Card1Level;
        public string _CardActive2;
        public int _Card2Level;
        public string _CardPassive;
        public int _CardPassiveLevel;
        /// <summary>
        /// Takes every cell as raw text, numeric ones included, and fills the fields in column
        /// order; a failure on one cell does not stop the cells after it. The first argument,
        /// __GOOGLEFU_ID, is not read anywhere in the body, so the row keeps no id of its own. Each
        /// text argument has Trim called on it, so passing null for one of them throws
        /// NullReferenceException and leaves construction unfinished.
        /// </summary>
        public OpponentsRow (string __GOOGLEFU_ID, string __Position, string __Name, string __Avatar, string __Skill, string __Tier, string __EngineUpgrade, string __GearboxUpgrade, string __TiresUpgrade, string __ExhaustUpgrade, string __TurboUpgrade, string __Vehicle, string __PrimaryPaint, string __CaliperPaint, string __Rims, string __RideHeight, string __RankingRaceReward, string __CardActive1, string __Card1Level, string __CardActive2, string __Card2Level, string __CardPassive, string __CardPassiveLevel)
        {
            int _temp_Position;
            // NumberStyles.Any with InvariantCulture accepts surrounding spaces, a sign,
            // parentheses, commas as thousands separators and a decimal point, whatever the device
            // culture is. For example, " 1,250 " becomes 1250 and "(5)" becomes -5. A fractional
            // value such as "2.5", text such as "abc", an empty cell or a number outside the int
            // range all make TryParse return false.
            if (int.TryParse(__Position, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_Position))
            {
                this._Position = _temp_Position;
            }
            else
            {
                // A failed parse is only logged; no exception is thrown and construction goes on.
                // _Position then stays at its default of 0, so callers can tell a bad cell from a
                // real 0 only through the log. Every numeric field below follows this same
                // pattern.
                UnityEngine.Debug.LogError("Failed To Convert _Position string: " + __Position + " to int");
            };

            // Trimming drops leading and trailing whitespace but keeps inner spaces, so " Red
            // Rival " is stored as "Red Rival". The vehicle, paint, rims and card names below are
            // trimmed the same way.
            this._Name = __Name.Trim();
            this._Avatar = __Avatar.Trim();
            int _temp_Skill;
            if (int.TryParse(__Skill, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_Skill))
            {
                this._Skill = _temp_Skill;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _Skill string: " + __Skill + " to int");
            };

            int _temp_Tier;
            if (int.TryParse(__Tier, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_Tier))
            {
                this._Tier = _temp_Tier;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _Tier string: " + __Tier + " to int");
            };

            int _temp_EngineUpgrade;
            if (int.TryParse(__EngineUpgrade, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_EngineUpgrade))
            {
                this._EngineUpgrade = _temp_EngineUpgrade;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _EngineUpgrade string: " + __EngineUpgrade + " to int");
            };

            int _temp_GearboxUpgrade;
            if (int.TryParse(__GearboxUpgrade, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_GearboxUpgrade))
            {
                this._GearboxUpgrade = _temp_GearboxUpgrade;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _GearboxUpgrade string: " + __GearboxUpgrade + " to int");
            };

            int _temp_TiresUpgrade;
            if (int.TryParse(__TiresUpgrade, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_TiresUpgrade))
            {
                this._TiresUpgrade = _temp_TiresUpgrade;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _TiresUpgrade string: " + __TiresUpgrade + " to int");
            };

            int _temp_ExhaustUpgrade;
            if (int.TryParse(__ExhaustUpgrade, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_ExhaustUpgrade))
            {
                this._ExhaustUpgrade = _temp_ExhaustUpgrade;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _ExhaustUpgrade string: " + __ExhaustUpgrade + " to int");
            };

            int _temp_TurboUpgrade;
            if (int.TryParse(__TurboUpgrade, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_TurboUpgrade))
            {
                this._TurboUpgrade = _temp_TurboUpgrade;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _TurboUpgrade string: " + __TurboUpgrade + " to int");
            };

            // Text cells are not checked against any list here. Whatever string the sheet holds,
            // including an empty one, is stored as it is after trimming.
            this._Vehicle = __Vehicle.Trim();
            this._PrimaryPaint = __PrimaryPaint.Trim();
            this._CaliperPaint = __CaliperPaint.Trim();
            this._Rims = __Rims.Trim();
            int _temp_RideHeight;
            if (int.TryParse(__RideHeight, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_RideHeight))
            {
                this._RideHeight = _temp_RideHeight;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _RideHeight string: " + __RideHeight + " to int");
            };

            // A reward written with separators, such as "12,000", is read as 12000. A value above
            // int.MaxValue fails and leaves the field at 0.
            int _temp_RankingRaceReward;
            if (int.TryParse(__RankingRaceReward, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_RankingRaceReward))
            {
                this._RankingRaceReward = _temp_RankingRaceReward;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _RankingRaceReward string: " + __RankingRaceReward + " to int");
            };

            // Each card name is followed by its level, and the two are handled independently. A
            // bad level logs an error and becomes 0, while the name is still stored.
            this._CardActive1 = __CardActive1.Trim();
            int _temp_Card1Level;
            if (int.TryParse(__Card1Level, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_Card1Level))
            {
                this._Card1Level = _temp_Card1Level;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _Card1Level string: " + __Card1Level + " to int");
            };

            this._CardActive2 = __CardActive2.Trim();
            int _temp_Card2Level;
            if (int.TryParse(__Card2Level, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_Card2Level))
            {
                this._Card2Level = _temp_Card2Level;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _Card2Level string: " + __Card2Level + " to int");
            };

            this._CardPassive = __CardPassive.Trim();
            int _temp_CardPassiveLevel;
            if (int.TryParse(__CardPassiveLevel, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _temp_CardPassiveLevel))
            {
                this._CardPassiveLevel = _temp_CardPassiveLevel;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed To Convert _CardPassiveLevel string: " + __CardPassiveLevel + " to int");
            };
        }
        /// <summary>
        /// Fixed at 22, which is the number of fields and of cases in GetStringDataByIndex, so
        /// valid indexes run from 0 to 21.
        /// </summary>
        public int Length
        {
            get
            {
                return 22;
            }
        }
        /// <summary>
        /// Read-only indexer that forwards to GetStringDataByIndex, so row[3] returns the same text
        /// as GetStringDataByIndex(3), the skill value.
        /// </summary>
        public string this[int i]
        {
            get
            {
                return GetStringDataByIndex(i);
            }
        }
        /// <summary>
        /// Maps a zero-based column index to the text of its field. Ints are turned into their
        /// decimal string, so a _Skill of 1250 comes back as "1250"; strings come back as they were
        /// stored after trimming.
        /// </summary>
        public string GetStringDataByIndex(int index)
        {
            string returnValue = string.Empty;
            // There is no default case. An index below 0 or above 21 matches nothing, and the
            // method returns the empty string it started with instead of throwing.
            switch(index)
            {
                case 0:
                {
                    returnValue = this._Position.ToString();
                    break;
                }
                case 1:
                {
                    returnValue = this._Name.ToString();
                    break;
                }
                case 2:
                {
                    returnValue = this._Avatar.ToString();
                    break;
                }
                case 3:
                {
                    returnValue = this._Skill.ToString();
                    break;
                }
                case 4:
                {
                    returnValue = this._Tier.ToString();
                    break;
                }
                case 5:
                {
                    returnValue = this._EngineUpgrade.ToString();
                    break;
                }
                case 6:
                {
                    returnValue = this._GearboxUpgrade.ToString();
                    break;
                }
                case 7:
                {
                    returnValue = this._TiresUpgrade.ToString();
                    break;
                }
                case 8:
                {
                    returnValue = this._ExhaustUpgrade.ToString();
                    break;
                }
                case 9:
                {
                    returnValue = this._TurboUpgrade.ToString();
                    break;
                }
                case 10:
                {
                    returnValue = this._Vehicle.ToString();
                    break;
                }
                case 11:
                {
                    returnValue = this._PrimaryPaint.ToString();
                    break;
                }
                case 12:
                {
                    returnValue = this._CaliperPaint.ToString();
                    break;
                }
                case 13:
                {
                    returnValue = this._Rims.ToString();
                    break;
                }
                case 14:
                {
                    returnValue = this._RideHeight.ToString();
                    break;
                }
                case 15:
                {
                    returnValue = this._RankingRaceReward.ToString();
                    break;
                }
                case 16:
                {
                    returnValue = this._CardActive1.ToString();
                    break;
                }
                case 17:
                {
                    returnValue = this._Card1Level.ToString();
                    break;
                }
                case 18:
                {
                    returnValue = this._CardActive2.ToString();
                    break;
                }
                case 19:
                {
                    returnValue = this._Card2Level.ToString();
                    break;
                }
                case 20:
                {
                    returnValue = this._CardPassive.ToString();
                    break;
                }
                case 21:
                {
                    returnValue = this._CardPassiveLevel.ToString();
                    break;
                }
            }
            // returnValue is only replaced when a case matched, so an empty result can mean either
            // an out-of-range index or a text field that is itself empty.
            return returnValue;
        }
        /// <summary>
        /// Same lookup as GetStringDataByIndex, but keyed by the field name with its leading
        /// underscore, for example "_Tier". The string switch compares exactly, so "_tier" or
        /// "Tier" finds nothing.
        /// </summary>
        public string GetStringData(string colID)
        {
            string returnValue = string.Empty;
            // An unknown column ID, or null, falls through every case and yields string.Empty
            // without an exception. Callers therefore can't tell a missing column from an empty
            // text field.
            switch(colID)
            {
                case "_Position":
                {
                    returnValue = this._Position.ToString();
                    break;
                }
                case "_Name":
                {
                    returnValue = this._Name.ToString();
                    break;
                }
                case "_Avatar":
                {
                    returnValue = this._Avatar.ToString();
                    break;
                }
                case "_Skill":
                {
                    returnValue = this._Skill.ToString();
                    break;
                }
                case "_Tier":
                {
                    returnValue = this._Tier.ToString();
                    break;
                }
                case "_EngineUpgrade":
                {
                    returnValue = this._EngineUpgrade.ToString();
                    break;
                }
                case "_GearboxUpgrade":
                {
                    returnValue = this._GearboxUpgrade.ToString();
                    break;
                }
                case "_TiresUpgrade":
                {
                    returnValue = this._TiresUpgrade.ToString();
                    break;
                }
                case "_ExhaustUpgrade":
                {
                    returnValue = this._ExhaustUpgrade.ToString();
                    break;
                }
                case "_TurboUpgrade":
                {
                    returnValue = this._TurboUpgrade.ToString();
                    break;
                }
                case "_Vehicle":
                {
                    returnValue = this._Vehicle.ToString();
                    break;
                }
                case "_PrimaryPaint":
                {
                    returnValue = this._PrimaryPaint.ToString();
                    break;
                }
                case "_CaliperPaint":
                {
                    returnValue = this._CaliperPaint.ToString();
                    break;
                }
                case "_Rims":
                {
                    returnValue = this._Rims.ToString();
                    break;
                }
                case "_RideHeight":
                {
                    returnValue = this._RideHeight.ToString();
                    break;
                }
                case "_RankingRaceReward":
                {
                    returnValue = this._RankingRaceReward.ToString();
                    break;
                }
                case "_CardActive1":
                {
                    returnValue = this._CardActive1.ToString();
                    break;
                }
                case "_Card1Level":
                {
                    returnValue = this._Card1Level.ToString();
                    break;
                }
                case "_CardActive2":
                {
                    returnValue = this._CardActive2.ToString();
                    break;
                }
                case "_Card2Level":
                {
                    returnValue = this._Card2Level.ToString();
                    break;
                }
                case "_CardPassive":
                {
                    returnValue = this._CardPassive.ToString();
                    break;
                }
                case "_CardPassiveLevel":
                {
                    returnValue = this._CardPassiveLevel.ToString();
                    break;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Builds a debug string of every field as "{name : value} " pairs in column order, for
        /// example "{_Position : 3} {_Name : Rival} ...", with a trailing space after the last
        /// pair. Each step concatenates onto the previous result, so one new string is created per
        /// field.
        /// </summary>
        public override string ToString()
        {
            string returnvalue = string.Empty;
            returnvalue = returnvalue + "{_Position : " + this._Position.ToString() + "} ";
            returnvalue = returnvalue + "{_Name : " + this._Name.ToString() + "} ";
            returnvalue = returnvalue + "{_Avatar : " + this._Avatar.ToString() + "} ";
            returnvalue = returnvalue + "{_Skill : " + this._Skill.ToString() + "} ";
            returnvalue = returnvalue + "{_Tier : " + this._Tier.ToString() + "} ";
            returnvalue = returnvalue + "{_EngineUpgrade : " + this._EngineUpgrade.ToString() + "} ";
            returnvalue = returnvalue + "{_GearboxUpgrade : " + this._GearboxUpgrade.ToString() + "} ";
            returnvalue = returnvalue + "{_TiresUpgrade : " + this._TiresUpgrade.ToString() + "} ";
            returnvalue = returnvalue + "{_ExhaustUpgrade : " + this._ExhaustUpgrade.ToString() + "} ";
            returnvalue = returnvalue + "{_TurboUpgrade : " + this._TurboUpgrade.ToString() + "} ";
            returnvalue = returnvalue + "{_Vehicle : " + this._Vehicle.ToString() + "} ";
            returnvalue = returnvalue + "{_PrimaryPaint : " + this._PrimaryPaint.ToString() + "} ";
            returnvalue = returnvalue + "{_CaliperPaint : " + this._CaliperPaint.ToString() + "} ";
            returnvalue = returnvalue + "{_Rims : " + this._Rims.ToString() + "} ";
            returnvalue = returnvalue + "{_RideHeight : " + this._RideHeight.ToString() + "} ";
            returnvalue = returnvalue + "{_RankingRaceReward : " + this._RankingRaceReward.ToString() + "} ";
            returnvalue = returnvalue + "{_CardActive1 : " + this._CardActive1.ToString() + "} ";
            returnvalue = returnvalue + "{_Card1Level : " + this._Card1Level.ToString() + "} ";
            returnvalue = returnvalue + "{_CardActive2 : " + this._CardActive2.ToString() + "} ";
            returnvalue = returnvalue + "{_Card2Level : " + this._Card2Level.ToString() + "} ";
            returnvalue = returnvalue + "{_CardPassive : " + this._CardPassive.ToString() + "} ";
            returnvalue = returnvalue + "{_CardPassiveLevel : " + this._CardPassiveLevel.ToString() + "} ";
            return returnvalue;
        }
    } //End of class: OpponentsRow
} //End of namespace: Google2u
