/*
 * Loads a paged grid controller for context menus: the grid layout, optional buttons, style ids
 * for labels and paging buttons, and a data id. Pixel sizes from the builder are divided by
 * MyGuiConstants.GUI_OPTIMAL_SIZE so layout code receives normalized GUI units. For example, a
 * size equal to half of that constant becomes 0.5 on each axis. Subclasses call this Init first
 * and then read their own settings.
 */
using System;

using Sandbox.Graphics.GUI;

using VRage.Utils;
using VRage.Game;
using VRage.Game.Definitions;

using VRageMath;

using ObjectBuilders.Definitions.GUI;

namespace Medieval.Definitions.GUI.Controllers
{
    [MyDefinitionType(typeof(MyObjectBuilder_GridControllerDefinition))]
    public class MyGridControllerDefinition : MyContextMenuControllerDefinition
    {
        public MyObjectBuilder_ContextMenuControllerDefinition.GridDefinition Grid;
        public MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition[] Buttons;
        public MyStringId PagingButtonStyleId;
        public MyStringId LabelStyleId;
        public MyStringId DataId;

        public Vector2 GridSizeGui { get; private set; }

        /// <summary>
        /// Needs a non-empty array, so a null Buttons and a zero-length Buttons both count as no
        /// buttons.
        /// </summary>
        public bool HasButtons { get { return Buttons != null && Buttons.Length != 0; } }

        public Vector2 ButtonSizeGui { get; private set; }

        public Vector2 PagingButtonSizeGui { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_GridControllerDefinition;

            // Grid is the builder's own object, so the MaxItems adjustment below also changes the
            // builder's value.
            Grid = ob.Grid;
            if (Grid != null)
            {
                // Raises MaxItems to at least one full page. With Columns 4 and Rows 3, a MaxItems
                // of 5 becomes 12, while a MaxItems of 20 stays 20.
                Grid.MaxItems = Math.Max(Grid.MaxItems, Grid.Columns * Grid.Rows);
            }
            Buttons = ob.Buttons;
            GridSizeGui = (Vector2)ob.GridSize / MyGuiConstants.GUI_OPTIMAL_SIZE;
            ButtonSizeGui = (Vector2)ob.ButtonSize / MyGuiConstants.GUI_OPTIMAL_SIZE;
            PagingButtonSizeGui = (Vector2)ob.PagingButtonSize / MyGuiConstants.GUI_OPTIMAL_SIZE;
            LabelStyleId = MyStringId.GetOrCompute(ob.LabelStyle);
            PagingButtonStyleId = MyStringId.GetOrCompute(ob.PagingButtonStyle);
            DataId = MyStringId.GetOrCompute(ob.DataId);
        }
    }
}
