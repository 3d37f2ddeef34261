/*
 * Picks opponent names from the Opponents table on the "Data" object and maps a skill value to a
 * difficulty level. The three selection actions share one pattern: scan every row name, collect
 * those matching the tier and a second filter, and pick one uniformly at random. If none match,
 * they retry with the tier alone, and if that also finds nothing, they fall back to the first row
 * name. The result lands in selectedName, and each action finishes in the same frame.
 */
using UnityEngine;
using System.Collections.Generic;
using Google2u;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Filters by tier and an inclusive skill range.
    /// </summary>
    [ActionCategory("BangerRacing Functions")]
    public class SelectOpponent : FsmStateAction
    {
        public FsmInt tier;
        public FsmInt minSkill;
        public FsmInt maxSkill;
        public FsmString selectedName;

        public override void Reset()
        {
            base.Reset();


        }

        public override void OnEnter()
        {
            Opponents opponentsData = GameObject.Find("Data").GetComponent<Opponents>();

            List<string> possibleOpponentNames = new List<string>();
            // Clamps tier to 1..5 and writes it back into the FSM variable, so the caller sees the
            // adjusted value; a tier of 7 becomes 5.
            tier.Value = Mathf.Clamp(tier.Value, 1, 5);

            for (int i = 0; i < opponentsData.rowNames.Count; i++)
            {
                OpponentsRow opponent = opponentsData.GetRow(opponentsData.rowNames[i]);
                // Both skill bounds are inclusive; if minSkill exceeds maxSkill, nothing matches
                // and the tier-only search runs.
                if (opponent._Tier == tier.Value && opponent._Skill >= minSkill.Value && opponent._Skill <= maxSkill.Value)
                {
                    possibleOpponentNames.Add(opponentsData.rowNames[i]);
                }
            }

            if (possibleOpponentNames.Count > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so the index stays
                // within the list.
                selectedName.Value = possibleOpponentNames[UnityEngine.Random.Range(0, possibleOpponentNames.Count)];
            }
            else
            {
                // if failed, search with less restrictions
                for (int i = 0; i < opponentsData.rowNames.Count; i++)
                {
                    OpponentsRow opponent = opponentsData.GetRow(opponentsData.rowNames[i]);
                    if (opponent._Tier == tier.Value)
                    {
                        possibleOpponentNames.Add(opponentsData.rowNames[i]);
                    }
                }
                // The list was empty before this search, so it now holds only tier matches.
                if (possibleOpponentNames.Count > 0)
                {
                    selectedName.Value = possibleOpponentNames[UnityEngine.Random.Range(0, possibleOpponentNames.Count)];
                }
                else
                {
                    // Reached only when no row has the clamped tier; the first row name is used
                    // regardless of tier.
                    selectedName.Value = opponentsData.rowNames[0];
                }
            }

            Finish();
        }
    }

    /// <summary>
    /// Like SelectOpponent, but the second filter keeps only opponents whose position is 22 or
    /// less.
    /// </summary>
    [ActionCategory("BangerRacing Functions")]
    public class SelectDailyOpponent : FsmStateAction
    {
        public FsmInt tier;
        public FsmString selectedName;

        public override void Reset()
        {
            base.Reset();


        }

        public override void OnEnter()
        {
            Opponents opponentsData = GameObject.Find("Data").GetComponent<Opponents>();

            List<string> possibleOpponentNames = new List<string>();
            tier.Value = Mathf.Clamp(tier.Value, 1, 5);

            for (int i = 0; i < opponentsData.rowNames.Count; i++)
            {
                OpponentsRow opponent = opponentsData.GetRow(opponentsData.rowNames[i]);
                // Position is compared inclusively: 22 is kept, 23 is dropped.
                if (opponent._Tier == tier.Value && opponent._Position <= 22)
                {
                    possibleOpponentNames.Add(opponentsData.rowNames[i]);
                }
            }

            if (possibleOpponentNames.Count > 0)
            {
                selectedName.Value = possibleOpponentNames[UnityEngine.Random.Range(0, possibleOpponentNames.Count)];
            }
            else
            {
                for (int i = 0; i < opponentsData.rowNames.Count; i++)
                {
                    OpponentsRow opponent = opponentsData.GetRow(opponentsData.rowNames[i]);
                    if (opponent._Tier == tier.Value)
                    {
                        possibleOpponentNames.Add(opponentsData.rowNames[i]);
                    }
                }
                if (possibleOpponentNames.Count > 0)
                {
                    selectedName.Value = possibleOpponentNames[UnityEngine.Random.Range(0, possibleOpponentNames.Count)];
                }
                else
                {
                    selectedName.Value = opponentsData.rowNames[0];
                }
            }

            Finish();
        }
    }

    /// <summary>
    /// Like SelectOpponent, but filters by an inclusive position range from minRank to maxRank.
    /// </summary>
    [ActionCategory("BangerRacing Functions")]
    public class SelectOpponentByRank : FsmStateAction
    {
        public FsmInt tier;
        public FsmInt minRank;
        public FsmInt maxRank;

        public FsmString selectedName;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            Opponents opponentsData = GameObject.Find("Data").GetComponent<Opponents>();

            // Unlike the other two actions, tier is not clamped here, so a tier no row carries
            // goes through both searches empty-handed and ends on the first row name.
            List<string> possibleOpponentNames = new List<string>();

            for (int i = 0; i < opponentsData.rowNames.Count; i++)
            {
                OpponentsRow opponent = opponentsData.GetRow(opponentsData.rowNames[i]);
                if (opponent._Tier == tier.Value && opponent._Position >= minRank.Value && opponent._Position <= maxRank.Value)
                {
                    possibleOpponentNames.Add(opponentsData.rowNames[i]);
                }
            }

            if (possibleOpponentNames.Count > 0)
            {
                selectedName.Value = possibleOpponentNames[UnityEngine.Random.Range(0, possibleOpponentNames.Count)];
            }
            else
            {
                for (int i = 0; i < opponentsData.rowNames.Count; i++)
                {
                    OpponentsRow opponent = opponentsData.GetRow(opponentsData.rowNames[i]);
                    if (opponent._Tier == tier.Value)
                    {
                        possibleOpponentNames.Add(opponentsData.rowNames[i]);
                    }
                }
                if (possibleOpponentNames.Count > 0)
                {
                    selectedName.Value = possibleOpponentNames[UnityEngine.Random.Range(0, possibleOpponentNames.Count)];
                }
                else
                {
                    selectedName.Value = opponentsData.rowNames[0];
                }
            }
            Finish();
        }
    }

    /// <summary>
    /// Maps a skill value to difficulty 0, 1 or 2 using thresholds from the GameModeSettings table
    /// on the "Data" object.
    /// </summary>
    [ActionCategory("BangerRacing Functions")]
    public class GetDifficultyBySkill : FsmStateAction
    {
        public FsmInt skill;
        public FsmInt difficulty;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            GameModeSettings settings = GameObject.Find("Data").GetComponent<GameModeSettings>();

            // Thresholds are checked from hardest down, so a skill meeting both gets 2; with
            // thresholds of 50 and 80, for example, skill 60 gives 1 and skill 80 gives 2.
            if (skill.Value >= settings.GetRow(GameModeSettings.rowIds.difficultyHardMinSkill)._Value)
            {
                difficulty.Value = 2;
            }
            else if (skill.Value >= settings.GetRow(GameModeSettings.rowIds.difficultyMediumMinSkill)._Value)
            {
                difficulty.Value = 1;
            }
            else
            {
                difficulty.Value = 0;
            }

            Finish();
        }
    }
}
