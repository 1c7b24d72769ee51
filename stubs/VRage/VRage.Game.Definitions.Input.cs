// Stand-in for the engine's VRage.Game.Definitions.Input: the definitions of controls (an action, its category and its default key or mouse button) and of their categories, read from their builders.
using VRage.Game.Definitions;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using VRage.Input.Input;
using VRage.Utils;

namespace VRage.Game.Definitions.Input
{
    public class MyObjectBuilder_ControlCategoryDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    public class MyObjectBuilder_ControlDefinition : MyObjectBuilder_DefinitionBase
    {
        public string Category;
        public MyKeys DefaultKey;
        public MyMouseButtons DefaultMouseButton;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ControlCategoryDefinition))]
    public class MyControlCategoryDefinition : MyDefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ControlDefinition))]
    public class MyControlDefinition : MyDefinitionBase
    {
        public MyStringHash CategoryId;
        public MyShortcut DefaultShortcut;
        public MyStringHash ActionId => Id.SubtypeId;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_ControlDefinition)builder;
            CategoryId = MyStringHash.GetOrCompute(ob.Category);
            if (ob.DefaultKey != MyKeys.None)
                DefaultShortcut.Input = new MyInputValue(MyInputSource.Keyboard, (byte)ob.DefaultKey);
            else if (ob.DefaultMouseButton != MyMouseButtons.None)
                DefaultShortcut.Input = new MyInputValue(MyInputSource.Mouse, (byte)ob.DefaultMouseButton);
        }
    }
}
