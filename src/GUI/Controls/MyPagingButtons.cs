/*
 * A row of page-number buttons, flanked by previous and next arrows when there are more pages than
 * fit, plus first and last arrows in Full shift mode. Any change of page, button size or spacing
 * rebuilds the whole row in RecalculatePaging, which shows a window of numbers around CurrentPage.
 * Clicks on numbers or arrows go through ChangePage, which stores the page, rebuilds the row and
 * raises PageChanged with the new index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage.Utils;
using Sandbox.Graphics;
using VRageMath;

using Sandbox.Graphics.GUI;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Layouts;

namespace Medieval.GUI.Controls
{
    public class MyPagingButtons : MyGuiControlParent
    {
        #region Enums
        protected enum PagingButtonType
        {
            Number,
            First,
            Previous,
            Next,
            Last
        }

        /// <summary>
        /// Full adds first and last arrows next to previous and next, at the cost of two numbered
        /// buttons.
        /// </summary>
        public enum PagingButtonShift
        {
            One,
            Full
        }
        #endregion

        #region Properties
        public PagingButtonShift Shift { get; protected set; }
        /// <summary>
        /// Set by SetPages; the row labels pages 0 to PageCount - 1 as 1 to PageCount.
        /// </summary>
        public int PageCount { get; protected set; }
        public Vector2 ButtonSize
        {
            get
            {
                return m_buttonSize;
            }
            set
            {
                m_buttonSize = value;
                RecalculatePaging();
            }
        }
        public float ButtonSpacing
        {
            get
            {
                return m_buttonSpacing;
            }
            set
            {
                m_buttonSpacing = value;
                RecalculatePaging();
            }
        }
        public int CurrentPage
        {
            get
            {
                return m_currentPage;
            }
            // Passes the value to ChangePage unclamped, so setting it rebuilds the row and raises
            // PageChanged even when the value has not changed.
            set
            {
                ChangePage(value);
            }
        }
        #endregion

        #region Fields
        protected int m_currentPage;
        /// <summary>
        /// Holds only the numbered buttons; the arrow buttons are added to Controls but not to this
        /// list.
        /// </summary>
        protected List<MyGuiControlImageButton> m_buttons = new List<MyGuiControlImageButton>();
        #endregion

        #region Fields Styles
        protected Vector2 m_buttonSize = new Vector2(0.02f);
        protected float m_buttonSpacing = 0.02f;
        #endregion

        #region Events
        public event Action<int> PageChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds no buttons. The row first appears when SetPages, ButtonSize, ButtonSpacing or
        /// CurrentPage is set.
        /// </summary>
        public MyPagingButtons(Vector2? position = null, Vector2? size = null, MyGuiDrawAlignEnum align = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, PagingButtonShift shift = PagingButtonShift.One) : base(position, size)
        {
            OriginAlign = align;
            Shift = shift;
        }
        #endregion

        #region Public Methods
        public void SetPages(int maxPages, int current = 0)
        {
            PageCount = maxPages;
            // Clamps the starting page into the new range; for example, 12 with 10 pages gives 9.
            current = MathHelper.Clamp(current, 0, PageCount - 1);
            ChangePage(current);
        }
        #endregion

        #region Non-public
        protected void RecalculatePaging()
        {
            // Throws away the previous row and the button list, so every call lays out from
            // scratch.
            Controls.Clear(true);
            m_buttons.Clear();
            float offset = m_buttonSpacing;
            // Counts how many button-plus-gap slots fit, minus one. For example, a width of 0.3
            // with the default 0.02 button and 0.02 gap gives ceil(7.5) - 1 = 7.
            int numPageNavButtons = (int)Math.Ceiling(Size.X / (m_buttonSize.X + offset)) - 1;
            MyLayoutHorizontal layout = new MyLayoutHorizontal(this, 0.0f);
            int numButtons = PageCount;
            // When the pages don't all fit, the previous and next arrows take two slots, and in
            // Full mode first and last take two more. With 7 slots that leaves 5 numbers, or 3 in
            // Full mode.
            if (PageCount > numPageNavButtons)
            {
                numButtons = numPageNavButtons - 2;
                if (Shift == PagingButtonShift.Full)
                {
                    var firstButton = CreatePageArrowButton(PagingButtonType.First);
                    layout.Add(firstButton, MyAlignV.Middle, true);
                    layout.Advance(m_buttonSpacing);
                    numButtons -= 2;
                }
                var prevButton = CreatePageArrowButton(PagingButtonType.Previous);
                layout.Add(prevButton, MyAlignV.Middle, true);
            }                 

            // The window starts about half its length before the current page. With 20 pages, 5
            // slots and page 10, offsetIndex is 3, so the window shows 7 to 11.
            int offsetIndex = (int)Math.Ceiling(numButtons / 2f); 

            int pageStart = Math.Max(0, CurrentPage - offsetIndex);

            // Near the end, the window is pulled back so it stays full. For page 19 of 20, the
            // start of 16 becomes 15, which shows 15 to 19. When all pages fit, this resets the
            // start to 0.
            if (pageStart + numButtons > PageCount)
            {
                pageStart = PageCount - numButtons;
            }

            int pageEnd = Math.Min(PageCount - 1, pageStart + numButtons - 1);

            for (int i = pageStart; i <= pageEnd; ++i)
            {
                MyGuiControlImageButton button = CreatePageButton(i);
                // Every numbered button gets a leading gap except page 0 when there are no arrows,
                // so the row doesn't start with empty space.
                if (i != 0 || PageCount > numPageNavButtons)
                {
                    layout.Advance(m_buttonSpacing);
                }
                layout.Add(button, MyAlignV.Middle, true);
                m_buttons.Add(button);
            }

            if (PageCount > numPageNavButtons)
            {
                var nextButton = CreatePageArrowButton(PagingButtonType.Next);
                layout.Advance(m_buttonSpacing);
                layout.Add(nextButton, MyAlignV.Middle, true);

                if (Shift == PagingButtonShift.Full)
                {
                    var lastButton = CreatePageArrowButton(PagingButtonType.Last);
                    layout.Advance(m_buttonSpacing);
                    layout.Add(lastButton, MyAlignV.Middle, true);
                }
            }
        }
        protected MyGuiControlImageButton CreatePageButton(int pageIndex)
        {
            StringBuilder text = new StringBuilder();
            text.Append(pageIndex + 1);
            MyGuiControlImageButton button = new MyGuiControlImageButton("Button", null, m_buttonSize, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, null, text, 1.0f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_CURSOR_OVER, OnButtonClicked, GuiSounds.MouseClick, null, false, null, null, true)
            {
                UserData = pageIndex,
                AutoFitSizes = false
            };
            button.ApplyStyle(m_styleName);
            // Marks the current page's button as checked, which sets it apart from the others.
            if (pageIndex == m_currentPage)
            {
                button.Checked = true;
            }
            return button;
        }
        protected MyGuiControlImageButton CreatePageArrowButton(PagingButtonType buttonType)
        {
            var text = string.Empty;
            switch (buttonType)
            {
                case PagingButtonType.First:
                    text = "|<";
                    break;
                case PagingButtonType.Previous:
                    text = "<";
                    break;
                case PagingButtonType.Next:
                    text = ">";
                    break;
                case PagingButtonType.Last:
                    text = ">|";
                    break;
            }

            var button = new MyGuiControlImageButton("Button", null, m_buttonSize, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, null, null, 1.0f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_CURSOR_OVER, OnSpecialButtonClicked, GuiSounds.MouseClick, null, false, null, null, false)
            {
                AutoFitSizes = false
            };
            button.ApplyStyle(m_styleName);
            // The arrow type is stored in UserData and read back by OnSpecialButtonClicked.
            button.UserData = buttonType;
            button.Text = text;
            return button;
        }
        void ChangePage(int page)
        {
            m_currentPage = page;
            RecalculatePaging();
            // Raised after the rebuild, so handlers see the new row; ChangePage itself does not
            // clamp the page.
            if(PageChanged != null)
            {
                PageChanged.Invoke(m_currentPage);
            }
        }
        void OnSpecialButtonClicked(MyGuiControlImageButton sender)
        {
            PagingButtonType buttonType = (PagingButtonType)sender.UserData;
            int index = m_currentPage;
            switch (buttonType)
            {
                case PagingButtonType.First:
                    index = 0;
                    break;
                case PagingButtonType.Previous:
                    index = m_currentPage - 1;
                    break;
                case PagingButtonType.Next:
                    index = m_currentPage + 1;
                    break;
                case PagingButtonType.Last:
                    index = PageCount - 1;
                    break;
            }
            // Clamps the result into 0 to PageCount - 1, so Previous on page 0 stays on 0 and Next
            // on the last page stays put.
            index = Math.Max(0, index);
            index = Math.Min(PageCount - 1, index);
            ChangePage(index);
        }
        void OnButtonClicked(MyGuiControlImageButton button)
        {
            // Number buttons carry their zero-based page index in UserData.
            ChangePage((int)button.UserData);
        }
        #endregion
    }
}
