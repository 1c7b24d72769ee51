/*
 * Context-menu condition that passes when the session runs in exactly the online mode named in its
 * builder. Init copies the mode, and IsValid compares it with MySession.Static.OnlineMode for
 * equality.
 */
using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Conditions;
using VRage.Game;
using Sandbox.Game.World;

namespace Medieval.GUI.ContextMenu.Conditions
{
    [MyContextMenuConditionType(typeof(MyObjectBuilder_OnlineModeCondition), isLocal: true)]
    public class MyOnlineModeCondition : MyContextMenuCondition
    {
        private MyOnlineModeEnum m_onlineMode;

        public override void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuCondition conditionBuilder)
        {
            base.Init(parent, conditionBuilder);

            MyObjectBuilder_OnlineModeCondition builder = conditionBuilder as MyObjectBuilder_OnlineModeCondition;
            m_onlineMode = builder.OnlineMode;
        }

        public override bool IsValid()
        {
            // Equality only: a single condition cannot accept several modes. Combine several of
            // these conditions with Or to accept more than one.
            return MySession.Static.OnlineMode == m_onlineMode;
        }
    }
}
