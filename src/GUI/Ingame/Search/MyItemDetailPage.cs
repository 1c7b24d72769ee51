/*
 * Shows a detail page for an inventory item: it extends the generic search detail page with a
 * block listing the research nodes that unlock the item. The constructor builds a header label and
 * a framed parent holding a six-column icon grid, and both stay hidden until there is something to
 * show. SetDisplayedDefinition fills the grid from the research that locks the item and shows the
 * block only if a node was added. It then lets the base page set the title and description, and
 * re-runs the layout. RefreshInternals stacks the description, the research header and the grid
 * from top to bottom inside the scrolling list, then sizes the list panel.
 */
using Medieval.Definitions.Research;
using Medieval.GUI.Helpers;
using Sandbox.Definitions;
using Sandbox.Gui;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Utility;
using Sandbox.Graphics.GUI;
using System.Collections.Generic;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Search
{
	public class MyItemDetailPage : MySearchDetailPage
	{
		/// <summary>
		/// Null when the last definition was not an inventory item; RefreshContents re-sends this
		/// field rather than the base page's m_definition.
		/// </summary>
		protected MyInventoryItemDefinition m_displayedDefinition;

		private MyGuiControlLabel m_researchHeader;

		private MyGuiControlParent m_researchParent;

		private MyGrid m_researchGrid;

		public MyItemDetailPage(MySearchIndexPage parent)
			: base(parent)
		{
			m_researchHeader = new MyGuiControlLabel
			{
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP
			};
			m_researchHeader.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
			m_researchHeader.ColorMask = MySearchIndexPage.DEFAULT_TEXT_COLOR;
			m_researchHeader.Text = MyTexts.GetString(MyMedievalTexts.ScreenSearch_Item_ResearchToUnlock);
			m_researchHeader.Visible = false;
			m_list.Controls.Add(m_researchHeader);
			m_researchParent = new MyGuiControlParent();
			m_researchParent.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_researchParent.Visible = false;
			m_researchParent.BackgroundTexture = m_background;
			m_list.Controls.Add(m_researchParent);
			m_researchGrid = new MyGrid();
			m_researchGrid.ApplyStyle(MyStringId.GetOrCompute("ResearchGrid"));
			m_researchGrid.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
			// The grid starts as one row of six, and SizeToFit gives RefreshInternals a grid
			// height to use before any item has been shown.
			m_researchGrid.ColumnsCount = 6;
			m_researchGrid.RowsCount = 1;
			m_researchGrid.SizeToFit();
			m_researchGrid.Renderer = new MyGridItemRendererBase();
			// Empty slots are drawn, so a partly filled row still shows all six cells.
			m_researchGrid.ShowEmptySlots = MyGrid.GridEmptyItemMode.Always;
			m_researchParent.Controls.Add(m_researchGrid);
		}

		protected override void RefreshInternals()
		{
			// The content width leaves room for the vertical scrollbar plus a 0.005 margin.
			float contentWidth = base.Size.X - m_listPanel.ScrollbarVSizeX - 0.005f;
			float contentHeight = 0f;
			if (m_descriptionHeader.Visible)
			{
				m_descriptionHeader.Size = new Vector2(contentWidth, 0.03f);
				contentHeight += m_descriptionHeader.Size.Y;
				m_descriptionMessage.Size = new Vector2(contentWidth, 0.2f);
				contentHeight += m_descriptionMessage.Size.Y + 0.01f;
			}
			m_researchHeader.Size = new Vector2(contentWidth, 0.03f);
			// The research block is sized even while hidden, so the list height always includes
			// it; with no description and grid height g, contentHeight is 0.03 + (g + 0.02) + 0.01
			// + 0.01.
			m_researchParent.Size = new Vector2(contentWidth, m_researchGrid.Size.Y + 0.02f);
			contentHeight = contentHeight + m_researchHeader.Size.Y + m_researchParent.Size.Y + 0.01f;
			contentHeight += 0.01f;
			m_list.Size = new Vector2(contentWidth, contentHeight);
			MyGuiControlBase previousControl = null;
			if (m_descriptionHeader.Visible)
			{
				// The list's origin is its centre, so negative half-sizes put the first control at
				// its top-left corner.
				m_descriptionHeader.Position = new Vector2((0f - m_list.Size.X) / 2f, (0f - m_list.Size.Y) / 2f);
				previousControl = m_descriptionHeader;
				m_descriptionMessage.Position = new Vector2(previousControl.Position.X, previousControl.Position.Y + previousControl.Size.Y);
				previousControl = m_descriptionMessage;
			}
			if (previousControl != null)
			{
				m_researchHeader.Position = new Vector2(previousControl.Position.X, previousControl.Position.Y + previousControl.Size.Y + 0.01f);
			}
			else
			{
				m_researchHeader.Position = new Vector2((0f - m_list.Size.X) / 2f, (0f - m_list.Size.Y) / 2f);
			}
			previousControl = m_researchHeader;
			m_researchParent.Position = new Vector2(previousControl.Position.X, previousControl.Position.Y + previousControl.Size.Y);
			previousControl = m_researchParent;
			// The button keeps its bottom-centre alignment from the base constructor, so this pins
			// it to the page's bottom edge.
			m_interactButton.Position = new Vector2(0f, base.Size.Y / 2f);
			m_listPanel.Size = new Vector2(base.Size.X, base.Size.Y - m_titleLabel.Size.Y - m_interactButton.Size.Y - 0.03f);
			m_listPanel.RefreshInternals();
		}

		public override void OnPageOpened()
		{
			base.OnPageOpened();
		}

		public override void OnPageClosed()
		{
			base.OnPageClosed();
		}

		public override void SetDisplayedDefinition(MyVisualDefinitionBase itemDefinition)
		{
			// A definition that is not an inventory item skips the research lookup and only hides
			// the research block.
			m_displayedDefinition = itemDefinition as MyInventoryItemDefinition;
			if (m_displayedDefinition == null)
			{
				m_researchHeader.Visible = false;
				m_researchParent.Visible = false;
				base.SetDisplayedDefinition(itemDefinition);
				return;
			}
			// Clearing first keeps nodes from the previously shown item out of the grid.
			m_researchGrid.Clear();
			// A null result means nothing locks the item. Each locking research can add several
			// nodes, one cell each, and the node is stored as the cell's UserData.
			List<MyResearchDefinition> lockingResearch = m_parent.Research.IsLockedBy(itemDefinition.Id);
			if (lockingResearch != null)
			{
				foreach (MyResearchDefinition lockingDefinition in lockingResearch)
				{
					IEnumerable<MyResearchNodeDefinition> researchNodes = MyResearchNodeDefinition.GetResearchNodes(lockingDefinition.Id);
					if (researchNodes == null)
					{
						continue;
					}
					foreach (MyResearchNodeDefinition researchNode in researchNodes)
					{
						MyGrid.Item gridItem = new MyGrid.Item
						{
							Icons = researchNode.Icons,
							UserData = researchNode,
							Tooltip = MyTooltipHelper.CreateTooltip(researchNode, MyTooltipHelper.MyTooltipFlags.VisualBase)
						};
						m_researchGrid.Add(gridItem);
					}
				}
			}
			if (m_researchGrid.GetItemsCount() > 0)
			{
				// The grid is re-sized to its new row count, so the parent height computed in
				// RefreshInternals follows it.
				m_researchGrid.RecalculateRowsCount();
				m_researchGrid.SizeToFit();
				m_researchHeader.Visible = true;
				m_researchParent.Visible = true;
			}
			else
			{
				m_researchHeader.Visible = false;
				m_researchParent.Visible = false;
			}
			// The base call sets the title and description and runs RefreshInternals, except when
			// the definition is null. The call after it lays out the page either way.
			base.SetDisplayedDefinition(itemDefinition);
			RefreshInternals();
		}

		public override void RefreshContents()
		{
			SetDisplayedDefinition(m_displayedDefinition);
		}
	}
}
