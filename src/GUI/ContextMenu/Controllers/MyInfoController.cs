/*
 * Builds a vertical stack of labels, each bound to a string data source looked up in the menu
 * context by that label's DataId, followed by an optional row of action buttons. CreateControl
 * must run first: it creates the label and data source lists that Update walks, passing each
 * source's current string to its label on every call.
 */
using Medieval.Definitions.GUI.Controllers;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using Medieval.GUI.ContextMenu.Helpers;
using ObjectBuilders.Definitions.GUI;
using ObjectBuilders.GUI;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using System;
using System.Collections.Generic;
using VRage;
using VRageMath;
using VRage.Utils;


namespace Medieval.GUI.ContextMenu.Controllers
{
    [MyContextMenuControllerType(typeof(MyObjectBuilder_InfoController))]
    public class MyInfoController : MyContextMenuController
    {
        /// <summary>
        /// Parallel to m_labels: entry i feeds label i, and Update skips a null entry.
        /// </summary>
        private List<IMySingleValueDataSource<string>> m_dataSources;
        private List<MyGuiControlLabel> m_labels;

        private MyContextMenuButtonsHelper m_buttons;

        public override MyGuiControlParent CreateControl()
        {
            m_dataSources = new List<IMySingleValueDataSource<string>>();
            m_labels = new List<MyGuiControlLabel>();

            var definition = m_definition as MyInfoControllerDefinition;
            // Width starts at one margin per side and grows to the widest label; height adds each
            // label plus one vertical margin.
            Vector2 size = new Vector2(Margin.X * 2, 0);

            MyGuiControlParent controlParent = new MyGuiControlParent();

            foreach (var labelDefinition in definition.Labels)
            {
                MyGuiControlLabel lbl = new MyGuiControlLabel(
                    size: definition.LabelSizeGui,
                    text: MyTexts.GetString(labelDefinition.TextId),
                    textAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER,
                    textScale: 1f);

                if (MyGuiSkinManager.Skin != null)
                {
                    MyGuiControlLabel.StyleDefinition style = null;
                    MyGuiSkinManager.Skin.LabelStyles.TryGetValue(labelDefinition.StyleNameId, out style);
                    lbl.ApplyStyle(style);
                }

                m_labels.Add(lbl);

                size.X = Math.Max(size.X, lbl.Size.X);
                size.Y += Margin.Y + lbl.Size.Y;

                // Added once per label so that indices stay aligned with m_labels.
                m_dataSources.Add(Menu.Context.GetDataSource<IMySingleValueDataSource<string>>(labelDefinition.DataId));
            }

            MyGuiControlParent halfHeightLayout = new MyGuiControlParent();
            if (definition.HasButtons)
            {
                m_buttons = new MyContextMenuButtonsHelper(this);
                // Row width is n buttons plus n-1 margins, and the panel widens if the row is
                // wider than the widest label.
                Vector2 controllerSize = new Vector2(
                    definition.ButtonSizeGui.X * definition.Buttons.Length + Margin.X * (definition.Buttons.Length - 1),
                    definition.ButtonSizeGui.Y);

                halfHeightLayout.Size = controllerSize;
                MyLayoutHorizontal layoutHorizontal = new MyLayoutHorizontal(halfHeightLayout, MarginPx.Y);

                // Buttons
                for (int i = 0; i < definition.Buttons.Length; i++)
                {
                    MyGuiControlImageButton button = m_buttons.CreateButton(definition.Buttons[i], definition.ButtonSizeGui);
                    if (i != 0)
                    {
                        layoutHorizontal.Advance(MarginPx.X);
                    }
                    layoutHorizontal.Add(button, MyAlignV.Middle);
                }

                if (controllerSize.X > size.X)
                {
                    size.X = controllerSize.X;
                }

                size.Y += controllerSize.Y + Margin.Y;
            }

            controlParent.Size = size;

            // Zero spacing here; the gaps come only from the explicit Advance after each label.
            MyLayoutVertical layout = new MyLayoutVertical(controlParent, 0);

            foreach (var l in m_labels)
            {
                layout.Add(l, MyAlignH.Center);
                layout.Advance(MarginPx.Y);
            }

            layout.Add(halfHeightLayout, MyAlignH.Center);

            return controlParent;
        }

        public override void Update()
        {
            base.Update();

            for (int i = 0; i < m_labels.Count; i++)
            {
                var dataSource = m_dataSources[i];
                if (dataSource != null)
                {
                    // The source's current string goes to the label's UpdateFormatParams on each
                    // call; a label whose source is null is left unchanged.
                    m_labels[i].UpdateFormatParams(dataSource.GetData());
                }
            }
        }
    }
}
