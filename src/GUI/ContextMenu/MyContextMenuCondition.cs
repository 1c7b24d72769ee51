/*
 * Base for context menu conditions created by the factory keyed on the condition type attribute.
 * Init stores the parent controller and, when a builder is given, its disabled description. An
 * instance converts implicitly to bool through IsValid.
 */
using VRage.Game;
using VRage.Utils;
using VRage.Factory;
using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;

namespace Medieval.GUI.ContextMenu
{
    [MyFactorable(typeof(MyObjectFactory<MyContextMenuConditionTypeAttribute, MyContextMenuCondition>))]
    public abstract class MyContextMenuCondition
    {
        /// <summary>
        /// Stays empty when Init is given a null builder.
        /// </summary>
        private string m_disabledDescription = string.Empty;

        protected MyContextMenuController m_parent;

        public virtual string DisabledDescription => m_disabledDescription;

        /// <summary>
        /// Calls IsValid on the instance, so converting a null condition throws.
        /// </summary>
        public static implicit operator bool(MyContextMenuCondition condition) => condition.IsValid();

        public virtual void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuCondition conditionBuilder)
        {
            m_parent = parent;

            if (conditionBuilder != null)
            {
                m_disabledDescription = conditionBuilder.DisabledDescription;
            }
        }

        public abstract bool IsValid();
    }
}
