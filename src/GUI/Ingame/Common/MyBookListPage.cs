/*
 * Base for book pages that show a vertically scrolling list. A child container holds the rows and
 * a scrollable panel wraps it. The panel is laid out to fill the page, below the title when the
 * title is shown. Opening the page empties the list via RefreshContents, which subclasses override
 * to repopulate after calling the base.
 */
using Sandbox.Graphics.GUI;
using VRage.Game;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Common
{
	public abstract class MyBookListPage : MyBookPage
	{
		protected MyGuiControlParent m_list;
		protected MyGuiControlScrollablePanel m_listPanel;

		public MyBookListPage(bool addTitleLabel = true) : base(addTitleLabel)
		{
			m_list = new MyGuiControlParent();
			m_list.Size = new Vector2(Size.X, 100f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

			m_listPanel = new MyGuiControlScrollablePanel(m_list);
			m_listPanel.Size = new Vector2(Size.X, m_titleLabel.Position.Y + m_titleLabel.Size.Y + 0.01f);
			m_listPanel.Position = new Vector2(0, Size.Y / 2f - m_listPanel.Size.Y / 2f);

			m_listPanel.ScrollbarVEnabled = true;
			m_listPanel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
			m_listPanel.ScrollbarColor = new Color(255, 225, 178);
			m_listPanel.ApplyScrollbarVStyle(
				MyStringId.GetOrCompute("BookVScrollbarThumb"),
				MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"),
				MyStringId.GetOrCompute("BookVScrollbarBackground")
			);
			Controls.Add(m_listPanel);
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();

			if (IsTitleVisible)
			{
				// The panel starts 0.02 plus the title height below the page's top edge
				// (-Size.Y/2). Its height shrinks by the same amount, so it still ends at the
				// bottom edge.
				m_listPanel.Size = new Vector2(Size.X, Size.Y - m_titleLabel.Size.Y - 0.02f);
				m_listPanel.Position = new Vector2(0f, -Size.Y / 2 + m_titleLabel.Size.Y + 0.02f);
			}
			else
			{
				m_listPanel.Size = new Vector2(Size.X, Size.Y);
				m_listPanel.Position = new Vector2(0f, -Size.Y / 2);
			}
		}

		public override void OnPageOpened()
		{
			base.OnPageOpened();
			RefreshContents();
		}

		public virtual void RefreshContents()
		{
			m_list.Controls.Clear(true);
		}
	}
}
