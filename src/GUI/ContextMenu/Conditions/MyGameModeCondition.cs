/*
 * Context-menu condition that passes when the session's current game mode is among the modes
 * allowed by its builder. The allowed modes are read once in Init as a flags value. IsValid maps
 * the session's CreativeMode switch to a single mode and tests it against those flags.
 */
using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Conditions;
using Sandbox.Game.World;

namespace Medieval.GUI.ContextMenu.Conditions
{
    [MyContextMenuConditionType(typeof(MyObjectBuilder_GameModeCondition), isLocal: true)]
    public class MyGameModeCondition : MyContextMenuCondition
    {
        private MyObjectBuilder_GameModeCondition.ValidGameMode m_validGameModes;

        public override void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuCondition conditionBuilder)
        {
            base.Init(parent, conditionBuilder);

            MyObjectBuilder_GameModeCondition builder = conditionBuilder as MyObjectBuilder_GameModeCondition;
            m_validGameModes = builder.ValidGameModes;
        }

        public override bool IsValid()
        {
            // Any session that is not creative counts as Survival. There is no third case.
            MyObjectBuilder_GameModeCondition.ValidGameMode currentGameMode = MySession.Static.CreativeMode ? MyObjectBuilder_GameModeCondition.ValidGameMode.Creative : MyObjectBuilder_GameModeCondition.ValidGameMode.Survival;

            // HasFlag passes if the allowed set contains the current mode's bits, so a set holding
            // both Creative and Survival matches either mode.
            return m_validGameModes.HasFlag(currentGameMode);
        }

    }
}
