/*
 * Describes numbered rules and the keyed list that holds them. A RuleDefinition always carries all
 * four typed parts, with RuleType defaulting to RULE_TIMED, while RuleDefineList maps string keys
 * to rules and hands out the next free two-digit hex suffix for a given base.
 */
using System.Collections.Generic;

namespace CommonData
{
    public class RuleDefinition
    {
        public const int RULE_STATIC = 0;
        public const int RULE_TIMED = 1;
        public const int RULE_SIGNALINPUT = 2;
        public const int RULE_THRESHOLD = 3;

        public string Obis_Id = "";
        public EditStatus Status = new EditStatus();
        public int RuleType = RULE_TIMED;
        public int index;
        public object Tag;

        public RuleDef_Static rDef_Static = new RuleDef_Static();

        public RuleDef_Timed rDef_Timed = new RuleDef_Timed();

        public RuleDef_SignalInput rDef_SignalInput = new RuleDef_SignalInput();

        public RuleDef_Threashold rDef_Threashold = new RuleDef_Threashold();

        public class RuleDef_Timed
        {
            public string TriggerTimeSubtype = "2";
            public uint TriggerTimeValue;
            public string ResetTimeSubtype = "2";
            public uint ResetTimeValue;
        }

        public class RuleDef_Static
        {
            public bool StatisticResult;
        }

        public class RuleDef_Threashold
        {
            public string ServerId = "";
            public string ObjName = "";
            public uint Condition;
            public PeriodEntry UpperThreshold = new PeriodEntry();
            public PeriodEntry LowerThreshold = new PeriodEntry();
        }

        public class RuleDef_SignalInput
        {
            public string ServerId = "";
            public string ObjName = "";
            public uint Flank_StateOfArt;
        }
    }

    public class RuleDefineList : Dictionary<string, RuleDefinition>
    {
        public string Attention = "";

        public const int MaxRuleDefLimit = 254;

        /// <summary>
        /// Tries suffixes 01 to FE in uppercase hex after ObisBase and returns the first number
        /// whose key is absent or whose rule is marked ToBeRemoved, or -1 when all 254 are taken.
        /// Example: with base+"01" and base+"02" in use, the result is 3; were base+"01" marked for
        /// removal, it would be 1.
        /// </summary>
        public int getNextFreeNN(string ObisBase)
        {
            int rc_NN = -1;

            for (int i = 1; i <= MaxRuleDefLimit; i = i + 1)
            {
                string key = ObisBase + i.ToString("X2");

                RuleDefinition rd = null;
                bool FoundKey = this.TryGetValue(key, out rd);
                if (FoundKey)
                {
                    if (rd.Status.ToBeRemoved)
                    {
                        rc_NN = i;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    rc_NN = i;
                    break;
                }
            }

            return rc_NN;
        }

    }
}
