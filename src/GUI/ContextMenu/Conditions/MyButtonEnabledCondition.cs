/*
 * Context-menu condition whose result is fixed when the menu is built: Init copies the IsEnabled
 * flag from its builder, and IsValid returns that flag unchanged on every call.
 */
using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Conditions;
using VRage.Game;
using Sandbox.Game.World;

namespace Medieval.GUI.ContextMenu.Conditions
{
    [MyContextMenuConditionType(typeof(MyObjectBuilder_ButtonEnabledCondition), isLocal: true)]
    public class MyButtonEnabledCondition : MyContextMenuCondition
    {
        /// <summary>
        /// Starts true, so the condition passes if IsValid runs before Init has set the flag.
        /// </summary>
        private bool m_isEnabled = true;

        public override void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuCondition conditionBuilder)
        {
            base.Init(parent, conditionBuilder);

            MyObjectBuilder_ButtonEnabledCondition builder = conditionBuilder as MyObjectBuilder_ButtonEnabledCondition;
            m_isEnabled = builder.IsEnabled;
        }

        public override bool IsValid()
        {
            return m_isEnabled;
        }
    }
}
