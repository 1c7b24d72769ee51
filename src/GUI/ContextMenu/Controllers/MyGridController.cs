/*
 * Shows the items of a grid data source one page at a time in a fixed rows-by-columns grid, with
 * numbered page buttons and an optional row of action buttons. CreateControl builds and measures
 * the label, grid, paging strip and buttons, then calls RecreatePaging and LoadPage to fill the
 * first page. LoadPage clamps the page, rebuilds the paging strip around it through
 * RecreatePaging, and copies that page's slice of the data into the grid. Selection flows both
 * ways: a grid selection is written back to the data source as an absolute index, and LoadPage
 * re-selects the slot holding the data source's selected index. Update lets W, A, S and D move the
 * grid selection.
 */
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using Medieval.GUI.ContextMenu.Helpers;
using Medieval.Definitions.GUI.Controllers;
using ObjectBuilders.Definitions.GUI;
using ObjectBuilders.GUI;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using System;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRageMath;
using VRage.Utils;


namespace Medieval.GUI.ContextMenu.Controllers
{
    [MyContextMenuControllerType(typeof(MyObjectBuilder_GridController))]
    public class MyGridController<T> : MyContextMenuController
    {
        /// <summary>
        /// Resolved lazily through the DataSource property, so read the property rather than this
        /// field.
        /// </summary>
        protected IMyGridDataSource<T> m_dataSource;
        protected MyGuiControlLabel m_gridLabel;
        protected MyAdvancedGrid m_grid;

        protected MyContextMenuButtonsHelper m_buttons;
        protected MyGuiControlParent m_pagingParent;
        /// <summary>
        /// Holds only the numbered page buttons, whose UserData is the zero-based page index as an
        /// int; the arrow buttons are kept out because their UserData is a bool, and LoadPage casts
        /// every entry here to int.
        /// </summary>
        protected List<MyGuiControlImageButton> m_pagingButtons;
        protected Vector2 m_pagingButtonSize;
        protected MyGuiControlImageButton.StyleDefinition m_pagingButtonStyle;

        /// <summary>
        /// Fetched from the menu context on first use by the definition's DataId. When DataId is
        /// empty the field stays null and the lookup is retried on every access, so every caller
        /// has to handle a null source.
        /// </summary>
        protected IMyGridDataSource<T> DataSource
        {
            get
            {
                if (m_dataSource == null)
                {
                    MyGridControllerDefinition definition = m_definition as MyGridControllerDefinition;
                    if (definition.DataId != MyStringId.NullOrEmpty)
                        m_dataSource = m_menu.Context.GetDataSource<IMyGridDataSource<T>>(definition.DataId);
                }
                return m_dataSource;
            }
        }
        /// <summary>
        /// Zero-based; CreateControl sets it to -1 so that the first LoadPage call, for page 0, is
        /// not skipped as unchanged.
        /// </summary>
        public int CurrentPage { get; protected set; }
        public int Pages { get; protected set; }
        /// <summary>
        /// Slots per page; set from the definition in CreateControl and recomputed from the grid's
        /// columns times rows in RecreatePaging.
        /// </summary>
        public int ItemsPerPage { get; protected set; }

        public override MyGuiControlParent CreateControl()
        {
            var definition = m_definition as MyGridControllerDefinition;
            var size = Vector2.Zero;

            // Must exist before RecreatePaging, which clears and refills it.
            m_pagingButtons = new List<MyGuiControlImageButton>();

            MyGuiControlParent controlParent = new MyGuiControlParent
            {
            };

            MyGuiControlLabel.StyleDefinition labelStyle = null;
            MyGuiControlGrid.StyleDefinition gridStyle = null;
            if (MyGuiSkinManager.Skin != null)
            {
                MyGuiSkinManager.Skin.LabelStyles.TryGetValue(definition.LabelStyleId, out labelStyle);
                MyGuiSkinManager.Skin.GridStyles.TryGetValue(definition.Grid.StyleNameId, out gridStyle);
                MyGuiSkinManager.Skin.ButtonStyles.TryGetValue(definition.PagingButtonStyleId, out m_pagingButtonStyle);
            }

            // Without a text id no label is created and no label height is counted.
            if (definition.Grid.TextId != MyStringId.NullOrEmpty)
            {
                m_gridLabel = new MyGuiControlLabel(
                    text: MyTexts.GetString(definition.Grid.TextId),
                    textAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER,
                    textScale: 1f);

                m_gridLabel.ApplyStyle(labelStyle);
                size = m_gridLabel.Size;
            }

            m_grid = new MyAdvancedGrid(
                size: definition.GridSizeGui,
                style: (MyGridStyle)gridStyle)
            {
                ColumnsCount = definition.Grid.Columns,
                RowsCount = definition.Grid.Rows,
                MaxItemCount = definition.Grid.MaxItems
            };
            m_grid.ShowEmptySlots = MyGrid.GridEmptyItemMode.Default;

            m_grid.BackgroundTexture = null;
            m_grid.SelectionEnabled = true;
            m_grid.ShowTooltipWhenDisabled = false;
            m_grid.SizeToFit();
            m_grid.ItemSelected += GridOnItemSelected;
            m_grid.SelectedIndex = null;

            // Width is the wider of the label and the grid plus one margin on each side; height
            // adds the grid and two vertical margins to the label's height.
            if (m_grid.Size.X > size.X)
            {
                size.X = m_grid.Size.X + 2 * Margin.X;
            }

            size.Y += m_grid.Size.Y + 2 * Margin.Y;

            // With -1 the LoadPage call below goes through for page 0, and RecreatePaging starts
            // its page window at 0 because the start is clamped to zero.
            CurrentPage = -1;
            Pages = 0;
            ItemsPerPage = definition.Grid.Rows * definition.Grid.Columns;
            m_pagingButtonSize = definition.PagingButtonSizeGui;
            m_pagingParent = new MyGuiControlParent(
                size: new Vector2(m_grid.Size.X, m_pagingButtonSize.Y));

            // Needs m_grid already sized and m_pagingParent created, since it divides the grid
            // width into button slots and fills the strip.
            RecreatePaging();
            size.Y += m_pagingParent.Size.Y + Margin.Y;

            // Added to the layout even without buttons, as an empty parent.
            MyGuiControlParent halfHeightLayout = new MyGuiControlParent();
            if (definition.HasButtons)
            {
                m_buttons = new MyContextMenuButtonsHelper(this);

                // Row width is n buttons plus n-1 gaps, e.g. 3 buttons 0.05 wide with a 0.01
                // margin give 0.17.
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

            MyLayoutVertical layout = new MyLayoutVertical(controlParent, definition.Margin.X);

            if (definition.Grid.TextId != MyStringId.NullOrEmpty)
            {
                layout.Add(m_gridLabel, MyAlignH.Left);
                layout.Advance(MarginPx.Y);
            }

            layout.Add(m_grid, MyAlignH.Center);
            layout.Advance(MarginPx.Y);

            layout.Add(m_pagingParent, MyAlignH.Left);
            layout.Advance(MarginPx.Y * 2);

            layout.Add(halfHeightLayout, MyAlignH.Center);

            // Fills the grid with page 0 and checks its page button.
            LoadPage();

            return controlParent;
        }

        public override void Update()
        {
            base.Update();

            // The keys do nothing while there is neither a selection nor any item.
            if (m_grid.SelectedIndex == null && m_grid.GetItemsCount() == 0)
            {
                return;
            }

            // With no selection, the lifted arithmetic on the null index yields null and ??
            // selects slot 0. D and A step one slot; S and W step a whole row, e.g. with 4 columns
            // slot 5 goes to 9 on S and to 1 on W.
            if (MyInput.Static.IsNewKeyPressed(MyKeys.D))
            {
                m_grid.SelectedIndex = m_grid.SelectedIndex + 1 ?? 0;
            }
            else if (MyInput.Static.IsNewKeyPressed(MyKeys.A))
            {
                m_grid.SelectedIndex = m_grid.SelectedIndex - 1 ?? 0;
            }
            else if (MyInput.Static.IsNewKeyPressed(MyKeys.S))
            {
                m_grid.SelectedIndex = m_grid.SelectedIndex + m_grid.ColumnsCount ?? 0;
            }
            else if (MyInput.Static.IsNewKeyPressed(MyKeys.W))
            {
                m_grid.SelectedIndex = m_grid.SelectedIndex - m_grid.ColumnsCount ?? 0;
            }
        }

        protected virtual void GridOnItemSelected(MyGrid grid, MyGrid.EventArgs args)
        {
            if (DataSource == null)
            {
                return;
            }

            // Converts the page-local slot to an absolute data index, e.g. page 2 with 12 items
            // per page and slot 3 gives 27.
            DataSource.SelectedIndex = CurrentPage * ItemsPerPage + args.ItemIndex;
        }

        protected virtual void RecreatePaging()
        {
            ItemsPerPage = m_grid.ColumnsCount * m_grid.RowsCount;

            // Calculate how many pages do we need.
            if (DataSource != null && ItemsPerPage > 0)
            {
                // E.g. 25 items at 12 per page give 3 pages. Without a data source Pages keeps its
                // previous value; an empty source gives 0, which falls back to one page below.
                Pages = (int)Math.Ceiling((double)DataSource.Length / ItemsPerPage);
            }
            if (Pages == 0)
            {
                Pages = 1;
            }

            // Both lists are rebuilt from scratch on each call, so the buttons of the previous
            // page window are discarded.
            m_pagingParent.Controls.Clear();
            m_pagingButtons.Clear();

            // Converts the pixel margin to normalised GUI units, divides the grid width by one
            // button plus one gap, rounds up and subtracts one; e.g. width 0.5 over 0.06 per slot
            // gives ceil(8.33) - 1 = 8 slots.
            int visiblePagingButtons = (int)Math.Ceiling(m_grid.Size.X / (m_pagingButtonSize.X + MarginPx.Y / MyGuiConstants.GUI_OPTIMAL_SIZE.X)) - 1;
            MyLayoutHorizontal layout = new MyLayoutHorizontal(m_pagingParent, MarginPx.Y);

            int buttonsToShow = Pages;

            // Previous page button
            if (Pages > visiblePagingButtons)
            {
                MyGuiControlImageButton button = CreatePageArrowButton(left: true);
                layout.Add(button, MyAlignV.Middle);

                buttonsToShow = visiblePagingButtons - 2;
            }

            // Centres a window of buttonsToShow pages on the current page, then pulls it back if
            // it runs past the last page. E.g. 10 pages, 6 shown, current page 8: half is 3, start
            // 5, 5 + 6 exceeds 10 so start becomes 4, and stop is 9, showing the buttons labelled
            // 5 to 10.
            int half = (int)Math.Ceiling(buttonsToShow / 2f);
            int start = Math.Max(0, CurrentPage - half);

            if (start + buttonsToShow > Pages)
            {
                start = Pages - buttonsToShow;
            }

            int stop = Math.Min(Pages - 1, start + buttonsToShow - 1);
          
            // Page buttons
            for (int i = start; i <= stop; i++)
            {
                MyGuiControlImageButton button = CreatePageButton(i);
                // A gap precedes every button except page 0 when no left arrow comes before it.
                if (i != 0 || Pages > visiblePagingButtons)
                {
                    layout.Advance(MarginPx.X);
                }
                layout.Add(button, MyAlignV.Middle);
                m_pagingButtons.Add(button);
            }

            // Next page button
            if (Pages > visiblePagingButtons)
            {
                MyGuiControlImageButton button = CreatePageArrowButton(left: false);

                layout.Advance(MarginPx.X);
                layout.Add(button, MyAlignV.Middle);
            }
        }

        protected MyGuiControlImageButton CreatePageButton(int pageIndex)
        {
            StringBuilder sb = new StringBuilder();
            // Labels are one-based, while UserData and the click handler use the zero-based index.
            sb.Append(pageIndex + 1);

            var button = new MyGuiControlImageButton(
                name: "Button",
                color: null,
                size: m_pagingButtonSize,
                textAlignment: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                text: sb,
                textScale: 1f,
                textAlignmentOnButton: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                highlightType: MyGuiControlHighlightType.WHEN_CURSOR_OVER,
                onButtonClick: btn => LoadPage(pageIndex))
            {
                UserData = pageIndex
            };
            button.ApplyStyle(m_pagingButtonStyle);

            return button;
        }

        protected virtual void LoadPage(int pageIndex = 0, bool force = false)
        {
            // Clicking the current page again does nothing unless force is set.
            if (pageIndex == CurrentPage && !force)
            {
                return;
            }

            // Clamped against Pages as left by the previous RecreatePaging, before the call below
            // recomputes it.
            CurrentPage = MathHelper.Clamp(pageIndex, 0, Pages - 1);
            RecreatePaging();

            // Only the button for the current page ends up checked.
            foreach (var b in m_pagingButtons)
            {
                b.Checked = (int)b.UserData == CurrentPage;
            }

            int startIndex = CurrentPage * ItemsPerPage;

            // The grid is cleared and unselected before filling, so a selection from the last page
            // never survives.
            m_grid.SetItemsToDefault();
            m_grid.SelectedIndex = null;
            for (int i = 0; i < ItemsPerPage; i++)
            {
                int itemIndex = startIndex + i;
                // Slots past the end of the data, or every slot when there is no source, are set
                // empty.
                if (DataSource == null || itemIndex >= DataSource.Length)
                {
                    m_grid.SetItemAt(i, null);
                    continue;
                }
                var item = CreateGridItem(itemIndex);
                m_grid.SetItemAt(i, item);

                // Restores the selection from the data source's absolute index, e.g. index 15 on
                // page 1 with 12 per page lands in slot 3.
                if (itemIndex == DataSource.SelectedIndex)
                {
                    m_grid.SelectedIndex = i;
                }
            }
        }

        private MyGuiControlImageButton CreatePageArrowButton(bool left)
        {
            StringBuilder sb = new StringBuilder();
            string arrow = left ? "<" : ">";
            sb.Append(arrow);

            // UserData holds the direction as a bool, which ShiftPageButtons reads to choose the
            // previous or next page.
            var button = new MyGuiControlImageButton(
                name: "Button",
                color: null,
                size: m_pagingButtonSize,
                textAlignment: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                text: sb,
                textScale: 1f,
                textAlignmentOnButton: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                highlightType: MyGuiControlHighlightType.WHEN_CURSOR_OVER,
                onButtonClick: ShiftPageButtons,
                enabled: false)
            {
                UserData = left
            };

            button.ApplyStyle(m_pagingButtonStyle);

            return button;
        }

        private void ShiftPageButtons(MyGuiControlImageButton sender)
        {
            // Moves one page back or forward and clamps into range, so an arrow at either end
            // yields the current page, which LoadPage then ignores as unchanged.
            int pageIndex = (bool)sender.UserData ? CurrentPage - 1 : CurrentPage + 1;
            pageIndex = Math.Max(0, pageIndex);
            pageIndex = Math.Min(Pages - 1, pageIndex);

            LoadPage(pageIndex);
        }

        protected virtual MyGrid.Item CreateGridItem(int index)
        {
            // Returns null without a data source; otherwise the item carries only the data as
            // UserData. Virtual, so subclasses can build a different item.
            MyGrid.Item item = null;
            if (DataSource != null)
            {
                T data = DataSource.GetData(index);
                item = new MyGrid.Item()
                {
                    UserData = data
                };
            }
            return item;
        }
    }
}
