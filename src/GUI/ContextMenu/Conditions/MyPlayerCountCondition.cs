/*
 * Context-menu condition comparing the number of connected clients, taken from Sync.Clients, with
 * a fixed count from its builder. The builder's operator is a flags value. Each set flag (Equal,
 * Greather, Less) adds one comparison, and the condition passes if any of them holds.
 */
using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Conditions;
using Sandbox.Game.Multiplayer;

namespace Medieval.GUI.ContextMenu.Conditions
{
    [MyContextMenuConditionType(typeof(MyObjectBuilder_PlayerCountCondition), isLocal: true)]
    public class MyPlayerCountCondition : MyContextMenuCondition
    {
        private int m_playerCount;
        /// <summary>
        /// Flags may be combined: Equal plus Greather acts as "at least", and Equal plus Less acts
        /// as "at most".
        /// </summary>
        private MyObjectBuilder_PlayerCountCondition.ConditonOperatior m_conditionOperator;

        public override void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuCondition conditionBuilder)
        {
            base.Init(parent, conditionBuilder);

            MyObjectBuilder_PlayerCountCondition builder = conditionBuilder as MyObjectBuilder_PlayerCountCondition;
            m_conditionOperator = builder.Operator;
            m_playerCount = builder.PlayerCount;
        }

        public override bool IsValid()
        {
            int currentPlayerCount = Sync.Clients.Count;
            // With no flag set, none of the checks below run and the condition always fails.
            bool isValid = false;

            if (m_conditionOperator.HasFlag(MyObjectBuilder_PlayerCountCondition.ConditonOperatior.Equal))
            {
                // Plain assignment is fine here because isValid is still false at this point.
                // Later flags OR their results in.
                isValid = currentPlayerCount == m_playerCount;
            }
            if (m_conditionOperator.HasFlag(MyObjectBuilder_PlayerCountCondition.ConditonOperatior.Greather))
            {
                isValid |= currentPlayerCount > m_playerCount;
            }
            if (m_conditionOperator.HasFlag(MyObjectBuilder_PlayerCountCondition.ConditonOperatior.Less))
            {
                // Example: 3 clients against a count of 2 with Equal plus Less: 3 == 2 is false
                // and 3 < 2 is false, so the result is false.
                isValid |= currentPlayerCount < m_playerCount;
            }

            return isValid;
        }
    }
}
