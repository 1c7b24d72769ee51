/*
 * Loads a listbox controller: buttons, the listbox layout, a data id and a lookup from item type
 * name to icon path. Init builds that lookup from the listbox's item types, and GetItemIcon reads
 * it when an item needs its icon.
 */
using System.Collections.Generic;

using Sandbox.Graphics.GUI;

using VRage.Utils;
using VRage.Game;
using VRage.Game.Definitions;

using VRageMath;

using ObjectBuilders.Definitions.GUI;

namespace Medieval.Definitions.GUI.Controllers
{
    [MyDefinitionType(typeof(MyObjectBuilder_ListboxControllerDefinition))]
    public class MyListboxControllerDefinition : MyContextMenuControllerDefinition
    {
        public MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition[] Buttons;
        public MyObjectBuilder_ContextMenuControllerDefinition.ListboxDefinition Listbox;
        public Dictionary<MyStringId, string> ListboxItemIcons;
        public MyStringId DataId;

        /// <summary>
        /// Checks only for null, so an empty array still reports true here.
        /// </summary>
        public bool HasButtons { get { return Buttons != null; } }

        public Vector2 ButtonSizeGui { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            // The map is created before the builder is read, so it exists, possibly empty, even
            // when the listbox or its item types are missing.
            ListboxItemIcons = new Dictionary<MyStringId, string>(MyStringId.Comparer);

            var ob = builder as MyObjectBuilder_ListboxControllerDefinition;

            Buttons = ob.Buttons;
            Listbox = ob.Listbox;
            if (Listbox != null && Listbox.ItemTypes != null)
            {
                foreach (var itemType in Listbox.ItemTypes)
                {
                    // Item types that share a name overwrite each other, so the last one in the
                    // list keeps its icon.
                    ListboxItemIcons[MyStringId.GetOrCompute(itemType.Name)] = itemType.Icon;
                }
            }
            ButtonSizeGui = (Vector2)ob.ButtonSize / MyGuiConstants.GUI_OPTIMAL_SIZE;
            DataId = MyStringId.GetOrCompute(ob.DataId);
        }

        /// <summary>
        /// Returns null for an item type with no icon entry, because TryGetValue leaves icon at its
        /// default on a miss.
        /// </summary>
        public string GetItemIcon(MyStringId itemType)
        {
            string icon = null;
            ListboxItemIcons.TryGetValue(itemType, out icon);
            return icon;
        }
    }
}
