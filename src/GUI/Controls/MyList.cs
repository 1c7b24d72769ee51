/*
 * A scrollable list that builds its items from an IListDatasource and stacks them along one axis
 * inside a MyGuiControlScrollablePanel. Setting the datasource, padding, orientation or size only
 * marks the list dirty, and the rebuild runs in the next Update, or at once through
 * RefreshList(true). A rebuild asks the datasource for a control at each index, sums their sizes
 * plus padding, places them one after another, hooks click handlers on active items and puts back
 * the earlier scroll position. Clicks are mapped to an index in the built item list and raised as
 * OnItemSelected or OnItemDoubleClicked.
 */
using VRageMath;
using VRage.Utils;
using Sandbox.Graphics.GUI;
using System;
using System.Collections.Generic;
using VRage.Collections;
using Sandbox.Graphics;

namespace Medieval.GUI.Controls
{
    public class MyList : MyGuiControlParent
    {
        /// <summary>
        /// Describes a control being selected.
        /// </summary>
        /// <param name="list">List the item is within.</param>
        /// <param name="index">Index of the item in existing list.</param>
        /// <param name="item">Actual control at index.</param>
        public delegate void ItemSelectedDelegate(MyList list, int index, MyGuiControlBase item);

        /// <summary>
        /// The event that is called when an item is selected in the list.
        /// </summary>
        public event ItemSelectedDelegate OnItemSelected;
        /// <summary>
        /// The event that is called when an item is double-clicked in the list.
        /// </summary>
        public event ItemSelectedDelegate OnItemDoubleClicked;

        /// <summary>
        /// The panel is the only direct child of this control; m_list is its scrolled content and
        /// holds the placed items.
        /// </summary>
        private MyGuiControlScrollablePanel m_listPanel;
        private MyGuiControlParent m_list;
        /// <summary>
        /// Items from the last rebuild, in datasource order. Null controls from the datasource are
        /// skipped, so an index here, which is the index the selection events report, can differ
        /// from the datasource index once any control was null.
        /// </summary>
        List<MyGuiControlBase> m_controls = new List<MyGuiControlBase>(10);
        /// <summary>
        /// Set by RefreshList and the IsVertical setter, cleared at the start of a rebuild in
        /// Update.
        /// </summary>
        bool m_isDirty = false;
        IListDatasource m_dataSource;

        public IListDatasource Datasource
        {
            get
            {
                return m_dataSource;
            }
            set
            {
                // Assigning the same datasource again does not rebuild; changes inside the
                // datasource need an explicit RefreshList.
                if (m_dataSource != value)
                {
                    m_dataSource = value;
                    RefreshList();
                }
            }
        }

        /// <summary>
        /// The contents change on every rebuild, so a reader taken before a rebuild may hold
        /// replaced controls.
        /// </summary>
        public ListReader<MyGuiControlBase> Items
        {
            get
            {
                return m_controls;
            }
        }

        float m_padding = 0f;
        public float Padding
        {
            get
            {
                return m_padding;
            }
            set
            {
                if (m_padding != value)
                {
                    m_padding = value;
                    RefreshList();
                }
            }
        }

        public float ScrollbarSize
        {
            get
            {
                // Update enables the vertical scrollbar only when the content is taller than the
                // control by more than one GUI pixel, so this is 0 while everything fits.
                if(m_listPanel.ScrollbarVEnabled)
                    return m_listPanel.ScrollbarVSizeX;
                else
                    return 0f;
            }
        }

        bool m_isVertical = true;
        public bool IsVertical
        {
            get
            {
                return m_isVertical;
            }
            set
            {
                if (m_isVertical != value)
                {
                    m_isVertical = value;
                    // Only marks dirty; the scrollbar switch itself happens in the next Update.
                    m_isDirty = true;
                }
            }
        }

        /// <summary>
        /// Offset added to the position of every item in the list.
        /// </summary>
        public Vector2 ItemOffset = Vector2.Zero;

        public MyList()
        {
            m_list = new MyGuiControlParent();
            // Size here is whatever the base control starts with; OnSizeChanged resizes the panel
            // once a real size is set.
            m_list.Size = new Vector2(Size.X, Size.Y);
            m_listPanel = new MyGuiControlScrollablePanel(m_list);
            m_listPanel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            m_listPanel.Size = new Vector2(Size.X, Size.Y);
            // With a top-centred origin, a Y of -Size.Y/2 puts the panel's top edge at this
            // control's top edge.
            m_listPanel.Position = new Vector2(0f, -Size.Y / 2f);
            m_listPanel.ScrollbarVEnabled = m_isVertical;
            m_listPanel.ScrollbarVWheel = m_isVertical;
            m_listPanel.ScrollbarHEnabled = !m_isVertical;
            m_listPanel.ScrollbarHWheel = !m_isVertical;
            m_listPanel.ScrollbarColor = new Color(255, 225, 178);
            SetVerticalScrollbarStyle("BookVScrollbarThumb", "BookVScrollbarThumbHighlight", "BookVScrollbarBackground");
            SetHorizontalScrollbarStyle("BookHScrollbarThumb", "BookHScrollbarThumbHighlight", "BookHScrollbarBackground");
            Controls.Add(m_listPanel);
        }

        protected override void OnSizeChanged()
        {
            // The panel follows this control's size, then the items are rebuilt because their
            // cross-axis size and the scrollbar decision depend on it.
            base.OnSizeChanged();
            m_listPanel.Size = new Vector2(Size.X, Size.Y);
            m_listPanel.Position = new Vector2(0, -Size.Y / 2f);
            RefreshList();
        }

        public override void Update()
        {
            base.Update();

            if(m_isDirty)
            {
                // The scroll position is read before the content is cleared, so the rebuilt list
                // keeps the view where it was; the horizontal bar is read instead when the list is
                // horizontal.
                float scrollPos = m_listPanel.ScrollbarVPosition;
                if (!m_isVertical)
                    scrollPos = m_listPanel.ScrollbarHPosition;
                m_list.Controls.Clear(true);
                m_isDirty = false;
                m_list.Size = Vector2.Zero;
                m_listPanel.ScrollbarVEnabled = m_isVertical;
                m_listPanel.ScrollbarHEnabled = !m_isVertical;
                
                // With no datasource the list stays empty with zero size, and because the dirty
                // flag is already cleared nothing rebuilds until RefreshList is called again.
                if (m_dataSource == null)
                    return;

                // The cross axis takes the control's size and the stacking axis starts at zero;
                // for a vertical list with three items of height 0.1 and padding 0.01 the result
                // is Y = 0.33, since padding follows every item including the last.
                Vector2 elementSize = new Vector2(0, 0);
                if (m_isVertical)
                    elementSize.X = Size.X;
                else
                    elementSize.Y = Size.Y;

                // The old items are unhooked before the list is cleared so they stop raising
                // selection events; only active items are hooked again below.
                foreach (var elem in m_controls)
                {
                    elem.OnMouseClicked -= HandleMouseClicked;
                    elem.OnMouseDoubleClicked -= HandleMouseDoubleClicked;
                }

                m_controls.Clear();
                int size = m_dataSource.NumberOfItems;
                for (int i = 0; i < size; i++)
                {
                    MyGuiControlBase control = m_dataSource.GetControlForIndex(this, i);
                    if (control != null)
                    {
                        m_controls.Add(control);
                        if (m_isVertical)
                        {
                            elementSize += new Vector2(0, control.Size.Y + Padding);
                        }
                        else
                        {
                            elementSize += new Vector2(control.Size.X + Padding, 0);
                        }
                    }
                }

                // Starting point is the top-left corner of the content measured from its centre.
                Vector2 top = new Vector2(-elementSize.X / 2f, -elementSize.Y / 2f);
                // Only the first item's border is checked; its pixel size is turned into
                // normalized units and added once along the stacking axis, moving every item by
                // that amount and growing the content to match.
                if(m_controls.Count > 0 && m_controls[0].Border.Enabled)
                {
                    var halfBorderPx = m_controls[0].Border.Size;
                    var halfBorderNorm = MyGuiManager.GetNormalizedSizeFromScreenSize(new Vector2(halfBorderPx, halfBorderPx));
                    if(m_isVertical)
                    {
                        top.Y += halfBorderNorm.Y;
                        elementSize.Y += halfBorderNorm.Y;
                    }
                    else
                    {
                        top.X += halfBorderNorm.X;
                        elementSize.X += halfBorderNorm.X;
                    }
                }

                m_list.Size = elementSize;
                var alignment = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
                // When the content is longer than the panel's visible area, items are placed from
                // the computed corner with a top-left origin; otherwise the cross-axis offset is
                // reset to 0 and items are centred on the cross axis.
                if(m_isVertical)
                {
                    if(m_list.Size.Y > m_listPanel.ScrolledAreaSize.Y)
                        alignment = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                    else
                    {
                        top.X = 0;
                        alignment = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
                    }
                }
                else if(!m_isVertical)
                {
                    if (m_list.Size.X > m_listPanel.ScrolledAreaSize.X)
                        alignment = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                    else
                    {
                        top.Y = 0;
                        alignment = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
                    }
                }

                foreach (var item in m_controls)
                {
                    // ItemOffset moves each item without changing the spacing between them.
                    item.Position = top + ItemOffset;
                    item.OriginAlign = alignment;
                    // Inactive items are placed but never hooked, so they raise no selection
                    // events.
                    if (item.IsActiveControl)
                    {
                        item.OnMouseClicked += HandleMouseClicked;
                        item.OnMouseDoubleClicked += HandleMouseDoubleClicked;
                    }
                    m_list.Controls.Add(item);
                    // Each item advances the next one by its own size plus padding, matching the
                    // sum used for the content size.
                    if (m_isVertical)
                        top += new Vector2(0, item.Size.Y + Padding);
                    else
                        top += new Vector2(item.Size.X + Padding, 0);
                }

                // The panel recalculates from the new content before the saved scroll position is
                // written back; the same saved value goes to both scrollbars.
                m_listPanel.RefreshInternals();
                m_listPanel.ScrollbarVPosition = scrollPos;
                m_listPanel.ScrollbarHPosition = scrollPos;
                // One GUI pixel in normalized units; a scrollbar and its wheel turn on only when
                // the content exceeds the control along the stacking axis by more than this, so a
                // difference of one pixel or less leaves scrolling off.
                var pixelSize = Vector2.One / MyGuiConstants.GUI_OPTIMAL_SIZE;
                m_listPanel.ScrollbarVEnabled = m_isVertical && ((m_list.Size.Y - Size.Y) > pixelSize.Y);
                m_listPanel.ScrollbarVWheel = m_listPanel.ScrollbarVEnabled;
                m_listPanel.ScrollbarHEnabled = !m_isVertical && ((m_list.Size.X - Size.X) > pixelSize.X);
                m_listPanel.ScrollbarHWheel = m_listPanel.ScrollbarHEnabled;
            }
        }

        private void HandleMouseClicked(MyGuiControlBase control, bool isPrimary)
        {
            // Lookup is by reference among the current items; a control that is no longer listed
            // unhooks itself and raises nothing.
            int index = m_controls.IndexOf(control);
            if(index < 0)
            {
                control.OnMouseClicked -= HandleMouseClicked;
                control.OnMouseDoubleClicked -= HandleMouseDoubleClicked;
                return;
            }

            OnItemSelected?.Invoke(this, index, control);
        }

        private void HandleMouseDoubleClicked(MyGuiControlBase control, bool isPrimary)
        {
            int index = m_controls.IndexOf(control);
            if (index < 0)
            {
                control.OnMouseClicked -= HandleMouseClicked;
                control.OnMouseDoubleClicked -= HandleMouseDoubleClicked;
                return;
            }

            if (OnItemDoubleClicked != null)
                OnItemDoubleClicked.Invoke(this, index, control);
        }

        /// <summary>
        /// Marks the list for rebuild in the next Update; with immediate set, Update runs now,
        /// including base.Update.
        /// </summary>
        public void RefreshList(bool immediate = false)
        {
            m_isDirty = true;
            if (immediate)
                Update();
        }

        /// <summary>
        /// Sets the style for the vertical scrollbar at once.
        /// </summary>
        /// <param name="thumbNormal">Name of normal thumb.</param>
        /// <param name="thumbHighlight">Name of thumb when pressed.</param>
        /// <param name="background">Name of background.</param>
        public void SetVerticalScrollbarStyle(string thumbNormal, string thumbHighlight, string background)
        {
            m_listPanel.ApplyScrollbarVStyle(MyStringId.GetOrCompute(thumbNormal), MyStringId.GetOrCompute(thumbHighlight), MyStringId.GetOrCompute(background));
        }

        /// <summary>
        /// Sets the style for the horizontal scrollbar at once.
        /// </summary>
        /// <param name="thumbNormal">Name of normal thumb.</param>
        /// <param name="thumbHighlight">Name of thumb when pressed.</param>
        /// <param name="background">Name of background.</param>
        public void SetHorizontalScrollbarStyle(string thumbNormal, string thumbHighlight, string background)
        {
            m_listPanel.ApplyScrollbarHStyle(MyStringId.GetOrCompute(thumbNormal), MyStringId.GetOrCompute(thumbHighlight), MyStringId.GetOrCompute(background));
        }

        public System.Nullable<Color> ScrollbarColor
        {
            get
            {
                return m_listPanel.ScrollbarColor;
            }
            set
            {
                m_listPanel.ScrollbarColor = value;
            }
        }

        public bool ScissorContent
        {
            get
            {
                return m_listPanel.ScissorContent;
            }
            set
            {
                m_listPanel.ScissorContent = value;
            }
        }
    }
}
