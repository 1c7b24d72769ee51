// Stand-in for the engine's Sandbox.Graphics.GUI: a listbox keeps its items and selection; a click on an item's row selects it, a second one soon after raises its double click.
using System;
using System.Collections.Generic;
using System.Text;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Graphics.GUI
{
    public class MyListbox : MyGuiControlBase
    {
        public class Item
        {
            public string Text;
            public MyTooltip Tooltip;
            public string[] Icons;
            public object UserData;

            public Item(string text, MyTooltip tooltip = null, string[] icons = null, object userData = null, MyFontStyle font = null)
            {
                Text = text;
                Tooltip = tooltip;
                Icons = icons;
                UserData = userData;
            }
        }

        public readonly List<Item> Items = new List<Item>();
        public readonly List<Item> SelectedItems = new List<Item>();

        public MyListbox(Vector2? position = null, Vector2? size = null, StyleDefinition style = null)
            : base(position, size, null, null, null, true, true, false, MyGuiControlHighlightType.WHEN_ACTIVE, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
            if (style != null)
                ApplyStyle(style);
        }

        public bool MultiSelect { get; set; }
        public bool AdditiveSelect { get; set; }
        public string Text { get; set; }
        public Vector2 ScrollbarOffset { get; set; }
        public float ScrollbarSizeAdjustment { get; set; }

        public event Action<MyListbox> ItemsSelected;
        public event Action<MyListbox> ItemDoubleClicked;

        public void Add(Item item) => Items.Add(item);

        public void ClearItems()
        {
            Items.Clear();
            SelectedItems.Clear();
        }

        public void ChangeSelection(List<bool> selection)
        {
            SelectedItems.Clear();
            for (int i = 0; i < selection.Count && i < Items.Count; i++)
                if (selection[i])
                    SelectedItems.Add(Items[i]);
            ItemsSelected?.Invoke(this);
        }

        public void SelectItem(Item item)
        {
            if (!MultiSelect)
                SelectedItems.Clear();
            SelectedItems.Add(item);
            ItemsSelected?.Invoke(this);
        }

        // A left click on an item's row (each as high as its style's item) selects it (with Ctrl, where many can be, as well as the others), and a second click soon after raises the double click.
        public override MyGuiControlBase HandleInput()
        {
            var handled = base.HandleInput();
            if (!m_clicked)
                return handled;
            int row = (int)((MyGuiManager.MouseCursorPosition.Y - GetPositionAbsoluteTopLeft().Y) / ((Style as MyListboxStyle)?.ItemSize ?? new MyListboxStyle().ItemSize).Y);
            if (row < 0 || row >= Items.Count)
                return handled;
            if (!MultiSelect || !VRage.Input.MyInput.Static.IsAnyCtrlKeyDown())
                SelectedItems.Clear();
            SelectItem(Items[row]);
            if (m_doubleClicked)
                ItemDoubleClicked?.Invoke(this);
            return this;
        }

        public void ScrollToolbarToTop() { }

        public void ApplyScrollbarStyle(MyGuiCompositeTexture thumb, MyGuiCompositeTexture thumbHighlight, MyGuiCompositeTexture background, Color? color = null) { }
    }
}
