
/*
 * Loads a context menu: the ids of its main controllers, the object builder type it applies to, a
 * style name, an optional position and whether it may be closed. Controller ids are copied into a
 * fresh array, and the context type is parsed from text.
 */
using VRage;
using VRage.Utils;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Library.Utils;
using VRageMath;
using VRage.ObjectBuilder;
using ObjectBuilders.Definitions.GUI;

namespace Medieval.Definitions.GUI
{
    [MyDefinitionType(typeof(MyObjectBuilder_ContextMenuDefinition), typeof(MyDefinitionHandler))]
    public class MyContextMenuDefinition : MyDefinitionBase
    {
        public MyDefinitionId[] MainControllers { get; private set; }

        public MyObjectBuilderType ContextType { get; private set; }

        /// <summary>
        /// Gets style name.
        /// </summary>
        public MyStringId StyleName { get; private set; }

        public Vector2? Position { get; private set; }

        public bool CanBeClosed { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_ContextMenuDefinition ob = builder as MyObjectBuilder_ContextMenuDefinition;
            // The array is sized from the builder's list, so each controller id is copied one to
            // one in the same order.
            MainControllers = new MyDefinitionId[ob.MainControllers.Count];
            for (var i = 0; i < MainControllers.Length; i++)
            {
                MainControllers[i] = ob.MainControllers[i];
            }
            // The TryParse result is not checked, so ContextType gets whatever s holds after the
            // call.
            MyObjectBuilderType.TryParse(ob.ContextType, out MyObjectBuilderType s);
            ContextType = s;
            StyleName = ob.StyleNameId;
            Position = ob.Position;
            CanBeClosed = ob.CanBeClosed;
        }
    }
}
