/*
 * Context-menu condition that combines child conditions with one operator: And, Or or Xor. Init
 * builds each child through MyContextMenuFactory from the nested builders. IsValid folds the
 * children's results from left to right. Every child is evaluated each time, with no
 * short-circuiting.
 */
using System;
using System.Collections.Generic;
using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Commands;
using ObjectBuilders.GUI.Conditions;

namespace Medieval.GUI.ContextMenu.Conditions
{
    [MyContextMenuConditionType(typeof(MyObjectBuilder_CombinedCondition), isLocal: true)]
    public class MyCombinedCondition : MyContextMenuCondition
    {
        private List<MyContextMenuCondition> Conditions = new List<MyContextMenuCondition>();

        private MyObjectBuilder_CombinedCondition.CombinedOperator Operator;

        public override void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuCondition conditionBuilder)
        {
            base.Init(parent, conditionBuilder);

            MyObjectBuilder_CombinedCondition builderCombined = conditionBuilder as MyObjectBuilder_CombinedCondition;
            Operator = builderCombined.Operator;

            // Clearing first keeps a repeated Init from adding the new children after the old
            // ones.
            Conditions.Clear();
            //Create all the condition statements
            foreach (MyObjectBuilder_ContextMenuCondition c in builderCombined.Conditions)
            {
                MyContextMenuCondition cmCondition = MyContextMenuFactory.CreateContextMenuCondition(parent, c);
                Conditions.Add(cmCondition);
            }
        }

        /// <summary>
        /// With no children this returns false. The first child only seeds the result, so with one
        /// child its value passes through and the operator is never checked.
        /// </summary>
        public override bool IsValid()
        {
            bool result = false;

            for (int i = 0; i < Conditions.Count; i++)
            {
                if (i == 0)
                {
                    result = Conditions[i].IsValid();
                }
                else
                {
                    bool nextBool = Conditions[i].IsValid();

                    switch (Operator)
                    {
                        case MyObjectBuilder_CombinedCondition.CombinedOperator.And:
                            result &= nextBool;
                            break;
                        case MyObjectBuilder_CombinedCondition.CombinedOperator.Or:
                            result |= nextBool;
                            break;
                        // Xor chains pairwise, so the result is true when an odd number of
                        // children hold: three true children give true ^ true = false, then false
                        // ^ true = true.
                        case MyObjectBuilder_CombinedCondition.CombinedOperator.Xor:
                            result ^= nextBool;
                            break;
                        default:
                            // This is reached only from the second child onward, so a single-child
                            // condition never throws here.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            return result;
        }
    }
}
