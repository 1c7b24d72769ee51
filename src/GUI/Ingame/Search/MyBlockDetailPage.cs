/*
 * Shows the details of a buildable block: the base page's description, a grid of required
 * components with their amounts, and a grid of the research nodes that unlock the block.
 * SetDisplayedDefinition fills both grids, sets their visibility and updates the base page
 * content, then RefreshInternals stacks the visible parts top to bottom inside a scrolling list.
 * Each grid is a RequirementsElement, and its double-click event carries the clicked item's
 * definition to HandleItemDoubleClick, which asks the parent index page to open that definition.
 * Any definition that is not a buildable block hides both grids and falls back to the base page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Medieval.Definitions;
using Medieval.Definitions.Block;
using Medieval.Definitions.Research;
using Medieval.GUI.Helpers;
using Medieval.GUI.ItemRenderers;
using Sandbox.Definitions;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Gui;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Search
{
	public class MyBlockDetailPage : MySearchDetailPage
	{
		/// <summary>
		/// A header label with a background panel below it, holding a six-column grid. Items store
		/// their definition in UserData so double-clicks can be turned back into definitions.
		/// </summary>
		private class RequirementsElement : MyGuiControlParent
		{
			private MyGuiControlLabel m_headerLabel;
			private MyGuiControlParent m_requirementsParent;
			private MyGrid m_requirementsGrid;

			public event Action<MyVisualDefinitionBase> OnItemDoubleClicked;

			public string Header
			{
				get { return m_headerLabel.Text; }
				set { m_headerLabel.Text = value; }
			}

			public Vector2 GridSize { get { return m_requirementsGrid.Size; } }

			public RequirementsElement(MyGuiCompositeTexture background, MyGridItemRendererBase gridItemRenderer = null)
			{
				// header
				m_headerLabel = new MyGuiControlLabel();
				m_headerLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
				m_headerLabel.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
				m_headerLabel.ColorMask = MySearchIndexPage.DEFAULT_TEXT_COLOR;
				Controls.Add(m_headerLabel);

				// requirements
				m_requirementsParent = new MyGuiControlParent();
				m_requirementsParent.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
				m_requirementsParent.BackgroundTexture = background;
				Controls.Add(m_requirementsParent);

				m_requirementsGrid = new MyAdvancedGrid(null, null, RequirementsItemMapping);
				m_requirementsGrid.ApplyStyle(MyStringId.GetOrCompute("ResearchGrid"));
				m_requirementsGrid.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
				m_requirementsGrid.ColumnsCount = 6;
				m_requirementsGrid.RowsCount = 1;
				m_requirementsGrid.SizeToFit();

				// Empty slots still take up space, so the fixed 6 columns keep their width when
				// fewer items are present.
				m_requirementsGrid.ShowEmptySlots = MyGrid.GridEmptyItemMode.Size;
				m_requirementsGrid.ItemDoubleClicked += OnRequirementsDoubleClicked;

				if (gridItemRenderer != null)
					m_requirementsGrid.Renderer = gridItemRenderer;

				m_requirementsParent.Controls.Add(m_requirementsGrid);
			}

			protected override void ClearEvents()
			{
				base.ClearEvents();

				// Drops outside subscribers along with the base events so the page is not kept
				// alive through this handler.
				OnItemDoubleClicked = null;
			}

			protected override void OnSizeChanged()
			{
				base.OnSizeChanged();

				const float titleSize = 0.03f;
				const float requirementsPaddings = 0.01f;

				// update content size/position when the element size changes
				m_headerLabel.Size = new Vector2(Size.X, titleSize);
				// The panel is the grid height plus 0.01 of padding above and below, which is the
				// 0.02 that RefreshInternals adds per element.
				m_requirementsParent.Size = new Vector2(Size.X, m_requirementsGrid.Size.Y +2 * requirementsPaddings);

				// With a center origin this puts the header at the top-left corner. For Size (0.5,
				// 0.15) the header sits at (-0.25, -0.075) and curY is 0.03 - 0.075 = -0.045, just
				// under the 0.03-high header.
				m_headerLabel.Position = -0.5f * Size;

				float curY = m_headerLabel.Size.Y - Size.Y * 0.5f;
				m_requirementsParent.Position = new Vector2(-0.5f * Size.X, curY);
			}

			public void RefreshData(List<MyGrid.Item> items)
			{
				// Clears the grid and adds the new items, then recalculates the row count and size
				// so the grid grows to fit them. The caller may reuse its list afterwards.
				m_requirementsGrid.Clear();

				foreach (MyGrid.Item item in items)
				{
					m_requirementsGrid.Add(item);
				}

				m_requirementsGrid.RecalculateRowsCount();
				m_requirementsGrid.SizeToFit();
			}

			private MyVisualDefinitionBase GetSelectedDefinition(MyGrid controlGrid, MyGrid.EventArgs args)
			{
				// A negative index or an empty slot gives null, and the double-click is then
				// ignored.
				if (args.ItemIndex >= 0 && controlGrid.GetItemAt(args.ItemIndex) != null)
				{
					return controlGrid.GetItemAt(args.ItemIndex).UserData as MyVisualDefinitionBase;
				}

				return null;
			}

			private void OnRequirementsDoubleClicked(MyGrid grid, MyGrid.EventArgs args)
			{
				MyVisualDefinitionBase definition = GetSelectedDefinition(grid, args);
				if (definition != null && OnItemDoubleClicked != null)
					OnItemDoubleClicked(definition);
			}
		}

		protected MyBuildableBlockDefinition m_displayedDefinition;

		public MyBuildableBlockDefinition Definition { get { return m_displayedDefinition; } }

		private readonly List<RequirementsElement> m_elements = new List<RequirementsElement>();
		private RequirementsElement m_components;
		private RequirementsElement m_research;

		/// <summary>
		/// Renderer mapping id passed to every requirements grid.
		/// </summary>
		private static MyDefinitionId RequirementsItemMapping = new MyDefinitionId(typeof(MyObjectBuilder_ItemRendererMappingDefinition), MyStringHash.GetOrCompute("Requirements"));

		public MyBlockDetailPage(MySearchIndexPage parent) : base(parent)
		{
			// Both elements share the page background. Their order in m_elements (components, then
			// research) sets their vertical order in RefreshInternals.
			m_components = new RequirementsElement(m_background);
			m_components.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_components.Visible = false;
			m_components.Header = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_Components);
			m_components.OnItemDoubleClicked += HandleItemDoubleClick;
			m_list.Controls.Add(m_components);

			m_elements.Add(m_components);

			// The research grid gets an explicit base renderer, while the components grid keeps
			// whatever the grid chooses from the mapping, which includes tag items.
			m_research = new RequirementsElement(m_background, new MyGridItemRendererBase());
			m_research.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_research.Visible = false;
			m_research.Header = MyTexts.GetString(MyMedievalTexts.ScreenSearch_Item_ResearchToUnlock);
			m_research.OnItemDoubleClicked += HandleItemDoubleClick;
			m_list.Controls.Add(m_research);

			m_elements.Add(m_research);
		}

		protected override void RefreshInternals()
		{
			const float paddings = 0.01f;
			// Leaves room for the vertical scrollbar plus a small margin so content does not sit
			// under it.
			float contentWidth = Size.X - m_listPanel.ScrollbarVSizeX - 0.005f;

			float contentHeight = 0;

			// resize explanation content
			if (m_descriptionHeader.Visible)
			{
				m_descriptionHeader.Size = new Vector2(contentWidth, 0.03f);
				contentHeight += m_descriptionHeader.Size.Y;

				m_descriptionMessage.Size = new Vector2(contentWidth, 0.2f);
				contentHeight += m_descriptionMessage.Size.Y + paddings;
			}

			// resize requirements
			m_components.Size = new Vector2(contentWidth, 0.03f + m_components.GridSize.Y + 0.02f);
			contentHeight += m_components.Size.Y + paddings;

			m_research.Size = new Vector2(contentWidth, 0.03f + m_research.GridSize.Y + 0.02f);
			contentHeight += m_research.Size.Y + paddings;

			contentHeight += paddings;

			// update content size/position
			m_list.Size = new Vector2(contentWidth, contentHeight);

			MyGuiControlBase prevControl = null;
			if (m_descriptionHeader.Visible)
			{
				// The first visible control is anchored at the top-left of m_list. Each later one
				// is placed below the previous control, with a padding gap between the requirement
				// elements.
				m_descriptionHeader.Position = new Vector2(-m_list.Size.X / 2, -m_list.Size.Y / 2);
				prevControl = m_descriptionHeader;

				m_descriptionMessage.Position = new Vector2(prevControl.Position.X, prevControl.Position.Y + prevControl.Size.Y);
				prevControl = m_descriptionMessage;
			}

			foreach (var elm in m_elements)
			{
				if (!elm.Visible)
					continue;

				if (prevControl != null)
					elm.Position = new Vector2(prevControl.Position.X, prevControl.Position.Y + prevControl.Size.Y + paddings);
				else
					elm.Position = new Vector2(-m_list.Size.X / 2, -m_list.Size.Y / 2);

				prevControl = elm;
			}

			m_interactButton.Position = new Vector2(0, Size.Y / 2);

			// The scroll panel takes whatever height is left after the title, the interact button
			// and a 0.03 margin.
			m_listPanel.Size = new Vector2(Size.X, Size.Y - m_titleLabel.Size.Y - m_interactButton.Size.Y - 0.03f);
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
		
		public override void SetDisplayedDefinition(MyVisualDefinitionBase definition)
		{
			m_displayedDefinition = definition as MyBuildableBlockDefinition;

			// Non-block definitions skip RefreshInternals here and leave layout to the base page.
			if (m_displayedDefinition == null)
			{
				m_components.Visible = false;
				m_research.Visible = false;

				// update search page content
				base.SetDisplayedDefinition(definition);

				return;
			}

			var requirementsItems = new List<MyGrid.Item>();

			var resourceAmounts = m_displayedDefinition.GetUnifiedComponentCounts();

			if (resourceAmounts != null)
			{
				// Components are sorted by display name so their order stays stable between
				// openings.
				var orderedResources = resourceAmounts.Keys.OrderBy(e => e.DisplayNameText);

				foreach (var consumerItemId in orderedResources)
				{
					MyGrid.Item resourceGridItem = null;

					MyItemTagDefinition tag = consumerItemId as MyItemTagDefinition;
					if (tag != null)
					{
						// Tag requirements get a tag item carrying the tag's icon set, so any item
						// matching the tag can be shown.
						resourceGridItem = new MyTagItemRenderer.MyTagItem { IconSet = tag.GetIconSet() };
					}
					else
					{
						resourceGridItem = new MyGrid.Item();
					}

					resourceGridItem.Icons = consumerItemId.Icons;
					// The amount is drawn as a multiplier, for example a count of 3 shows "3x".
					resourceGridItem.Text = $"{resourceAmounts[consumerItemId]}x";
					resourceGridItem.Tooltip = CreateTooltip(consumerItemId, m_parent.Settings.ShowAdvancedTooltips, true);
					resourceGridItem.UserData = consumerItemId;

					requirementsItems.Add(resourceGridItem);
				}
			}

			m_components.RefreshData(requirementsItems);
			// The components grid is shown even when the block has no components.
			m_components.Visible = true;

			// The list is reused for research items. This is possible because RefreshData has
			// already copied the component items into the grid.
			requirementsItems.Clear();
			var researches = m_parent.Research.IsLockedBy(definition.Id);
			if (researches != null)
			{
				foreach (var research in researches)
				{
					// Research ids with no nodes are skipped, so the research element is shown
					// only if at least one node was found.
					var nodes = MyResearchNodeDefinition.GetResearchNodes(research.Id);
					if (nodes == null)
						continue;

					foreach (var node in nodes)
					{
						MyGrid.Item researchItem = new MyGrid.Item
						{
							Icons = node.Icons,
							UserData = node,
							Tooltip = MyTooltipHelper.CreateTooltip(node, MyTooltipHelper.MyTooltipFlags.VisualBase)
						};

						requirementsItems.Add(researchItem);
					}
				}
			}

			m_research.RefreshData(requirementsItems);
			m_research.Visible = requirementsItems.Count > 0;

			// update search page content
			base.SetDisplayedDefinition(definition);

			RefreshInternals();
		}

		private MyVisualDefinitionBase GetSelectedDefinition(MyGrid controlGrid, MyGrid.EventArgs args)
		{
			if (args.ItemIndex >= 0 && controlGrid.GetItemAt(args.ItemIndex) != null)
			{
				return controlGrid.GetItemAt(args.ItemIndex).UserData as MyVisualDefinitionBase;
			}

			return null;
		}

		private void OnRequirementsDoubleClicked(MyGrid grid, MyGrid.EventArgs args)
		{
			if (m_parent == null)
				return;

			MyVisualDefinitionBase definition = GetSelectedDefinition(grid, args);
			if (definition != null)
				m_parent.OpenPage(definition);
		}

		private void HandleItemDoubleClick(MyVisualDefinitionBase definition)
		{
			if (m_parent == null || definition == null)
				return;

			// Opens the clicked component or research node as a new page on the parent index page.
			m_parent.OpenPage(definition);
		}
	}
}
