/*
 * Builds the crafting-screen panel for a physical power provider: a wrapping label above a list
 * whose only row is a grid of the tools that can drive the provider. The constructor looks up the
 * component's definition, grows the panel height by the number of tool rows, and hands the
 * definition to a nested datasource. The datasource builds the grid only when the list asks for
 * its row. Each tool is an item or a tag and gets a tooltip with its description, any tag
 * equivalents and the time taken from ToolMapping.
 */
using System;
using System.Collections.Generic;
using Medieval.Entities.Components.Crafting;
using Medieval.Entities.Components.Crafting.Power;
using Medieval.GUI.Controls;
using Medieval.GUI.Helpers;
using Medieval.GUI.ItemRenderers;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Input;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Gui;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Crafting
{

	/// <summary>
	/// Keys this control to MyPhysicalPowerProviderComponent for the factory.
	/// </summary>
	[PowerProviderControlAttribute(typeof(MyPhysicalPowerProviderComponent))]
	public class MyPhysicalPowerProviderControl : MyPowerProviderControl
	{

		/// <summary>
		/// Feeds the tools list a single row containing the whole requirements grid.
		/// </summary>
		private class RequiredToolsListDatasource : IListDatasource
		{
			private MyPhysicalPowerProviderComponentDefinition m_physicalPowerProviderDefinition;

			/// <summary>
			/// A null definition yields an empty list, so a list that asks only for indices below
			/// this count never reaches the null definition in GetControlForIndex.
			/// </summary>
			public int NumberOfItems => m_physicalPowerProviderDefinition == null ? 0 : 1;

			public RequiredToolsListDatasource(MyPhysicalPowerProviderComponentDefinition physicalPowerProviderDefinition)
			{
				m_physicalPowerProviderDefinition = physicalPowerProviderDefinition;
			}

			public MyGuiControlBase GetControlForIndex(MyList list, int index)
			{
				Vector2 listSize = list.Size;
				MyDefinitionId id = new MyDefinitionId(typeof(MyObjectBuilder_ItemRendererMappingDefinition), MyStringHash.GetOrCompute("Requirements"));
				// Ceiling of the tool count over three columns: 1 to 3 tools give 1 row, 4 give 2,
				// 7 give 3; an empty mapping gives (0-1)/3 = 0 under integer truncation, so 1 row.
				int rowsCount = 1 + (m_physicalPowerProviderDefinition.ToolMapping.Count - 1) / 3;
				MyAdvancedGrid myAdvancedGrid = new MyAdvancedGrid(null, null, id);
				myAdvancedGrid.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
				myAdvancedGrid.ApplyStyle(MyStringId.GetOrCompute("CraftingScreen_RequirementsGrid"));
				myAdvancedGrid.Size = listSize;
				myAdvancedGrid.ColumnsCount = 3;
				myAdvancedGrid.RowsCount = rowsCount;
				// Called after columns and rows are set, since the fitted size depends on them.
				myAdvancedGrid.SizeToFit();
				myAdvancedGrid.SelectionEnabled = false;
				foreach (KeyValuePair<MyDefinitionId, TimeSpan> item in m_physicalPowerProviderDefinition.ToolMapping)
				{
					// A ToolMapping key may name an item or a tag; keys that resolve to neither
					// are skipped, leaving fewer cells.
					MyVisualDefinitionBase itemOrTagDefinition = MyInventoryItemDefinition.GetItemOrTagDefinition(item.Key);
					if (itemOrTagDefinition == null)
					{
						continue;
					}
					MyTooltip toolTip = CreateItemTooltip(itemOrTagDefinition);
					// Resolves as an inventory item first and falls back to a tag; tag cells also
					// carry the tag's IconSet.
					MyInventoryItemDefinition definition = MyDefinitionManager.Get<MyInventoryItemDefinition>(itemOrTagDefinition.Id);
					if (definition != null)
					{
						MyGrid.Item gridItem = new MyGrid.Item
						{
							Text = string.Empty,
							Icons = definition.Icons,
							Tooltip = toolTip,
							UserData = definition,
							Color = Color.White
						};
						myAdvancedGrid.Add(gridItem);
					}
					else
					{
						MyItemTagDefinition tagDefinition = MyDefinitionManager.Get<MyItemTagDefinition>(itemOrTagDefinition.Id);
						if (tagDefinition != null)
						{
							MyTagItemRenderer.MyTagItem tagItem = new MyTagItemRenderer.MyTagItem
							{
								Text = string.Empty,
								Icons = tagDefinition.Icons,
								IconSet = tagDefinition.GetIconSet(),
								Tooltip = toolTip,
								UserData = tagDefinition,
								Color = Color.White
							};
							myAdvancedGrid.Add(tagItem);
						}
					}
				}
				return myAdvancedGrid;
			}

			private MyTooltip CreateItemTooltip(MyVisualDefinitionBase definition)
			{
				MyTooltip myTooltip = new MyTooltip();
				// Recalculation is suspended while lines are added and restored before a single
				// RecalculateSize at the end.
				myTooltip.RecalculateOnChange = false;
				myTooltip.AddTitle(definition.DisplayNameText);
				if (!string.IsNullOrEmpty(definition.DescriptionText))
				{
					myTooltip.AddLine(definition.DescriptionText);
				}
				// A tag's tooltip lists, after a blank line, every item the tag stands for.
				if (definition is MyItemTagDefinition myItemTagDefinition)
				{
					myTooltip.AddLine(string.Empty);
					myTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ItemTagTooltip_Equivalents));
					foreach (MyInventoryItemDefinition item in myItemTagDefinition.Items)
					{
						myTooltip.AddLine($"- {item.DisplayNameText}");
					}
				}
				// The time line appears only when this definition's own Id is a ToolMapping key.
				if (m_physicalPowerProviderDefinition.ToolMapping.TryGetValue(definition.Id, out var toolTime))
				{
					myTooltip.AddLine(string.Empty);
					myTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.CraftingScreen_PowerProvider_Physical_Tooltip, MyTooltipHelper.CreateTimeString(toolTime)));
				}
				MyTooltipHelper.AddDebugTooltipLines(myTooltip, definition.Id);
				// Definitions from a non-main package get a small yellow mod marker.
				if (definition.Package != null && !definition.Package.IsMain)
				{
					myTooltip.AddLine($"[Mod: {definition.Package.Name}]", 0.8f, MyGuiConstants.DEBUG_FONT_ID, Color.Yellow);
				}
				myTooltip.RecalculateOnChange = true;
				myTooltip.RecalculateSize();
				return myTooltip;
			}
		}

		private MyPhysicalPowerProviderComponent m_powerComponent;

		private MyGuiControlLabel m_label;

		private MyGuiControlParent m_itemContainer;

		/// <summary>
		/// Sits inside m_itemContainer, which the vertical layout centres below the label.
		/// </summary>
		private MyList m_toolsList;

		public MyPhysicalPowerProviderControl(MyCraftingController.PowerProvider powerProvider)
			: base(powerProvider)
		{
			m_powerComponent = powerProvider.GetComponent<MyPhysicalPowerProviderComponent>();
			// The definition may be null; the height then stays at 230 and the list shows nothing.
			MyPhysicalPowerProviderComponentDefinition myPhysicalPowerProviderComponentDefinition = MyDefinitionManager.Get<MyPhysicalPowerProviderComponentDefinition>(m_powerComponent.DefinitionId);
			float height = 230f;
			if (myPhysicalPowerProviderComponentDefinition != null)
			{
				int? toolCount = myPhysicalPowerProviderComponentDefinition.ToolMapping?.Count;
				// toolCount is null when ToolMapping is null, so both checks together require a
				// real, non-empty mapping.
				if (toolCount.GetValueOrDefault() > 0 && toolCount.HasValue)
				{
					height += 30f;
					// Same row count as the grid: for 5 tools, rows = 2 and height = 230 + 30 +
					// 160 = 420.
					int rows = 1 + (myPhysicalPowerProviderComponentDefinition.ToolMapping.Count - 1) / 3;
					height += (float)rows * 80f;
				}
			}
			base.Size = new Vector2(330f, height) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			base.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.CENTER, Padding);
			m_label = new MyGuiControlLabel();
			m_label.LayoutStyle = MyGuiControlLayoutStyle.FILL;
			m_label.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_TitleBar_Title"));
			m_label.Text = MyTexts.GetString(MyMedievalTexts.CraftingScreen_PowerProvider_Physical_Label);
			m_label.EnableAutoWrap = true;
			// Insertion order under the vertical layout puts the label above the tools container.
			Insert(m_label);
			m_itemContainer = new MyGuiControlParent();
			m_itemContainer.LayoutStyle = MyGuiControlLayoutStyle.COLUMN;
			m_itemContainer.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.CENTER);
			Insert(m_itemContainer);
			m_toolsList = new MyList();
			m_toolsList.LayoutStyle = MyGuiControlLayoutStyle.COLUMN;
			m_toolsList.Datasource = new RequiredToolsListDatasource(myPhysicalPowerProviderComponentDefinition);
			m_itemContainer.Controls.Add(m_toolsList);
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			// Caps the title at 70% of the panel width.
			base.TitleFixedWidth = base.Size.X * 0.7f;
		}
	}
}
