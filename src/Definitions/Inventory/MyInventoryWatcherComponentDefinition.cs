/*
 * Loads settings for a component that watches one inventory and displays on a signpost. Both names
 * are hashed. A font style is built from the builder, or from fixed defaults when none is given.
 */
using Sandbox.Gui.Styles;
using VRage.Utils;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Definitions.Inventory;
using Medieval.ObjectBuilders.Definitions.Inventory;
using VRageMath;

namespace Medieval.Definitions.Inventory
{
	[MyDefinitionType(typeof(MyObjectBuilder_InventoryWatcherComponentDefinition))]
	public class MyInventoryWatcherComponentDefinition : MyMultiComponentDefinition
    {
        public MyStringHash WatchedInventory;
        public MyStringHash DisplaySignpost;
        public MyFontStyle FontStyle;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_InventoryWatcherComponentDefinition def = builder as MyObjectBuilder_InventoryWatcherComponentDefinition;
            WatchedInventory = MyStringHash.GetOrCompute(def.WatchedInventory);
            DisplaySignpost = MyStringHash.GetOrCompute(def.DisplaySignpost);
            // FontStyle is optional in the builder. When it is present, its font name is hashed
            // and its size and color are passed on with the normal font type. Otherwise the font
            // is VollkornMedium at size 2 in AliceBlue.
            if (def.FontStyle != null)
            {
                MyObjectBuilder_InventoryWatcherComponentDefinition.SignpostFontDef fontDef = def.FontStyle.Value;
                FontStyle = new MyFontStyle(MyStringHash.GetOrCompute(fontDef.Font), fontDef.Size, fontDef.ColorValue, MyFontType.Normal);
            }
            else FontStyle = new MyFontStyle(MyStringHash.GetOrCompute("VollkornMedium"), 2, Color.AliceBlue, MyFontType.Normal);
        }
    }
}
