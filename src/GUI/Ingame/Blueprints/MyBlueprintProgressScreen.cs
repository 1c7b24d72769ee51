/*
 * Shows the progress of the controller's active blueprint build in a modal screen with two
 * side-by-side panels. The main panel holds the thumbnail, the attributes, an optional
 * description, the percentage done, the incomplete block count, and the skip-layer and cancel
 * buttons. The side panel lists missing resources through a nested data source that reads the
 * controller by index. The constructor subscribes to the controller's progress event and builds
 * the controls. Each event refreshes the list and the two progress labels, and OnClosed
 * unsubscribes and drops the controller. Building and updating read ActiveBlueprint.Value, so an
 * active blueprint must exist at those times.
 */
using Medieval.Entities.Components.Blocks;
using Medieval.GameSystems;
using Medieval.GUI.Controls;
using Sandbox.Game.GUI.Controls;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.GameServices;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Blueprints
{
	/// <summary>
	/// Keeps references only to the controls whose content changes after creation, plus the panels
	/// used for positioning.
	/// </summary>
	public class MyBlueprintProgressScreen : MyGuiScreenBase
	{
		private MyDecoratedPanel m_mainDetailPanel;
		private MyGuiControlImage m_thumbnail;
		private MyGuiControlLabel m_percentageLabel;
		private MyGuiControlLabel m_blockCountLabel;
		private MyGuiControlImageButton m_skipLayerButton;
		private MyGuiControlImageButton m_cancelButton;

		private MyDecoratedPanel m_resourcesPanel;
		private MyList m_resourceList;

		public MyBlueprintScreenController Controller { get; private set; }

		/// <summary>
		/// The event subscription made here stays live until OnClosed removes it, so the controller
		/// calls back into this screen for its whole open lifetime.
		/// </summary>
		public MyBlueprintProgressScreen(MyBlueprintScreenController controller) : base(null, null, null, false, null, 0f, 0f)
		{
			this.CanHideOthers = false;
			this.EnabledBackgroundFade = true;
			Controller = controller;
			Controller.OnProgressUpdated += OnBlueprintProgressUpdated;
			this.RecreateControls(true);
		}

		/// <summary>
		/// Looks up the scrollbar textures in the skin, falling back to built-in constants, then
		/// lays out both panels in pixel units of a 1300-pixel-wide design that are later divided
		/// by GUI_OPTIMAL_SIZE to get normalized sizes.
		/// </summary>
		public override void RecreateControls(bool constructor)
		{
			base.RecreateControls(constructor);

			MyGuiCompositeTexture thumbTexture = null;
			// TryGetValue leaves the variable null when the key is missing, so each of the three
			// lookups needs its own fallback assignment.
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(VRage.Utils.MyStringId.GetOrCompute("BookVScrollbarThumb"), out thumbTexture))
			{
				thumbTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
			}
			MyGuiCompositeTexture thumbHighlightTexture = null;
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(VRage.Utils.MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out thumbHighlightTexture))
			{
				thumbHighlightTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
			}
			MyGuiCompositeTexture backgroundTexture = null;
			if (!MyGuiSkinManager.Skin.Textures.TryGetValue(VRage.Utils.MyStringId.GetOrCompute("BookVScrollbarBackground"), out backgroundTexture))
			{
				backgroundTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
			}

			// With these values the side panel is 1300 - 730 - 25 = 545 pixels wide, and the main
			// panel's left edge is at 0.5 * 1300 - 730 = -80 pixels from the screen centre.
			int screenWidth = 1300;
			int mainSidePanelWidth = 730;
			int paddingBetweenPanels = 25;
			int sidePanelSize = screenWidth - mainSidePanelWidth - paddingBetweenPanels;

			// The main panel must be built first because CreateResourcesPanel positions itself
			// from m_mainDetailPanel.Position.
			CreateMainPanel(0.5f * screenWidth - mainSidePanelWidth, mainSidePanelWidth, thumbTexture, thumbHighlightTexture, backgroundTexture);
			CreateResourcesPanel(paddingBetweenPanels, sidePanelSize);
		}

		/// <summary>
		/// Builds the main panel's top-left-aligned vertical stack: thumbnail and attributes side
		/// by side, then the optional description, then the progress figures, with the two buttons
		/// placed absolutely in a band reserved at the bottom.
		/// </summary>
		private void CreateMainPanel(float position, int centerWidth, MyGuiCompositeTexture thumb, MyGuiCompositeTexture thumbHighlight, MyGuiCompositeTexture background)
		{
			// Nullable.Value throws InvalidOperationException when there is no active blueprint,
			// so this screen may only be built while one exists.
			MyBlueprintControlBlockComponent.BlueprintProgress blueprint = Controller.ActiveBlueprint.Value;

			m_mainDetailPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Brownish);
			m_mainDetailPanel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_mainDetailPanel.Size = new Vector2(centerWidth, 1000f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			// A null blueprint name falls back to the localized unknown-blueprint text; an empty
			// name is shown as it is.
			m_mainDetailPanel.Title = blueprint.Blueprint.Name ?? MyTexts.GetString(MyMedievalTexts.BlueprintProgress_UnknownBlueprint);
			m_mainDetailPanel.TitleColor = Color.LightBlue;
			m_mainDetailPanel.TitleFixedWidth = m_mainDetailPanel.Size.X * 0.7f;
			// Top alignment at -500 with a 1000-pixel height spans the panel from -500 to +500, so
			// it is vertically centred on the screen.
			m_mainDetailPanel.Position = new Vector2(position, -500f) / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
			m_mainDetailPanel.OnTopRightButtonClicked += OnCloseClicked;
			Controls.Add(m_mainDetailPanel);

			float packageWidth = 400f;
			// This gives a 16:9 thumbnail: 400 / 1.7778 is about 225 pixels high.
			float packageHeight = packageWidth / 1.7778f;

			var topPackage = new MyGuiControlParent();
			topPackage.Size = new Vector2(650f, packageHeight) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			topPackage.Layout = new MyHorizontalLayoutBehavior(VRage.Utils.MyVerticalAlignment.CENTER, null, 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
			m_mainDetailPanel.Controls.Insert(m_mainDetailPanel.DecorationLayer, topPackage);

			string thumbnailTexture = "Textures/GUI/Book/QuestBook_Quest_Thumbnail.png";
			// A custom image is used only when its path is non-blank and exists on disk; otherwise
			// the default quest thumbnail is shown.
			if (!string.IsNullOrWhiteSpace(blueprint.Blueprint.Image) && File.Exists(blueprint.Blueprint.Image))
			{
				thumbnailTexture = blueprint.Blueprint.Image;
			}

			m_thumbnail = new MyGuiControlImage();
			m_thumbnail.Size = new Vector2(packageWidth, packageHeight) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_thumbnail.SetTexture(thumbnailTexture);
			topPackage.Controls.Add(m_thumbnail);

			var attributesLabel = new MyLabelledControl(true);
			attributesLabel.Label = MyTexts.GetString(MyMedievalTexts.BlueprintProgress_AttributesLabel);
			attributesLabel.LayoutStyle = MyGuiControlLayoutStyle.Normal;
			attributesLabel.SetLabelStyle(MyHorizontalAlignment.CENTER, MyStringId.GetOrCompute("ContextMenuLabel"));
			topPackage.Controls.Add(attributesLabel);

			var attributes = new MyGuiControlParent();
			attributes.Layout = new MyVerticalLayoutBehavior(VRage.Utils.MyHorizontalAlignment.CENTER, null, 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			attributes.LayoutStyle = MyGuiControlLayoutStyle.Normal;
			attributesLabel.Child = attributes;

			// The author row is skipped both when there is no author id and when it is zero;
			// otherwise the name comes from the game service persona lookup.
			if (blueprint.Blueprint.AuthorId != null && blueprint.Blueprint.AuthorId != 0)
			{
				string personaName = MyGameService.GetPersonaName(blueprint.Blueprint.AuthorId.Value);
				var authorIcon = new MyIconLabel("Textures/GUI/Icons/Controls/Blueprint_Workshop.png", personaName, MyStringId.GetOrCompute("MapCooldown"));
				authorIcon.Size = new Vector2(attributes.Size.X, 30f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
				attributes.Controls.Add(authorIcon);
			}


			Vector2 gridSizeIconSize = new Vector2(attributes.Size.X, 30f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

			// The comparison is exact and case-sensitive, so any value other than "LargeGrid",
			// including null, shows the small-grid row.
			if (blueprint.Blueprint.GridSize == "LargeGrid")
			{
				var gridSizeIcon = new MyIconLabel("Textures/GUI/Blueprint/LargeGrid.png", MyTexts.GetString(MyMedievalTexts.BlueprintProgress_GridSize_Large), MyStringId.GetOrCompute("MapCooldown"));
				gridSizeIcon.Size = gridSizeIconSize;
				attributes.Controls.Add(gridSizeIcon);
			}
			else
			{
				var gridSizeIcon = new MyIconLabel("Textures/GUI/Blueprint/SmallGrid.png", MyTexts.GetString(MyMedievalTexts.BlueprintProgress_GridSize_Small), MyStringId.GetOrCompute("MapCooldown"));
				gridSizeIcon.Size = gridSizeIconSize;
				attributes.Controls.Add(gridSizeIcon);
			}

			// The block count row reuses the small-grid icon and the grid-size row's size,
			// inserting NumberOfBlocks into the localized format string.
			var numOfBlocksIcon = new MyIconLabel("Textures/GUI/Blueprint/SmallGrid.png", String.Format(MyTexts.GetString(MyMedievalTexts.BlueprintProgress_NumberOfBlocksLabel), blueprint.Blueprint.NumberOfBlocks), MyStringId.GetOrCompute("MapCooldown"));
			numOfBlocksIcon.Size = gridSizeIconSize;
			attributes.Controls.Add(numOfBlocksIcon);

			// The whole description section, label and editor, exists only when the description
			// has visible characters.
			if (!string.IsNullOrWhiteSpace(blueprint.Blueprint.Description))
			{
				var descriptionLabel = new MyLabelledControl(true);
				descriptionLabel.Label = MyTexts.GetString(MyMedievalTexts.BlueprintProgress_Description);
				descriptionLabel.Size = new Vector2(topPackage.Size.X, 280f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
				descriptionLabel.LayoutStyle = MyGuiControlLayoutStyle.Normal;
				descriptionLabel.SetLabelStyle(MyHorizontalAlignment.CENTER, MyStringId.GetOrCompute("ContextMenuLabel"));

				m_mainDetailPanel.Controls.Insert(m_mainDetailPanel.DecorationLayer, descriptionLabel);

				var descriptionEditor = new MyGuiControlMultilineEditableText(null, null, null, null, null);
				descriptionEditor.ApplyFontStyle(MyStringId.GetOrCompute("BodySmaller"));
				descriptionEditor.ApplyScrollbarStyle(thumb, thumbHighlight, background, new Color(255, 225, 178));
				descriptionEditor.ScrollbarPositionOffset = new Vector2(0.01f, 0f);
				// Disabling the editor makes it a read-only, scrollable display of the
				// description.
				descriptionEditor.Enabled = false;
				descriptionEditor.TextBoxAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
				descriptionEditor.LayoutStyle = MyGuiControlLayoutStyle.Normal;
				descriptionLabel.Child = descriptionEditor;

				// The text is wrapped once, here, against the editor's width, font and scale at
				// this moment.
				var tempWrappingString = new StringBuilder(blueprint.Blueprint.Description);
				tempWrappingString.Autowrap(descriptionEditor.Size.X, descriptionEditor.Font, descriptionEditor.TextScale);
				descriptionEditor.Text = tempWrappingString;
			}

			var progress = new MyLabelledControl(true);
			progress.Label = MyTexts.GetString(MyMedievalTexts.BlueprintProgress_Progress);
			progress.Size = new Vector2(topPackage.Size.X, 150f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			progress.LayoutStyle = MyGuiControlLayoutStyle.Fixed;
			progress.SetLabelStyle(MyHorizontalAlignment.CENTER, MyStringId.GetOrCompute("ContextMenuLabel"));
			m_mainDetailPanel.Controls.Insert(m_mainDetailPanel.DecorationLayer, progress);

			var progressContainer = new MyGuiControlParent();
			progressContainer.LayoutStyle = MyGuiControlLayoutStyle.Normal;
			progressContainer.Layout = new MyHorizontalLayoutBehavior(VRage.Utils.MyVerticalAlignment.CENTER, null, 0f);
			progress.Child = progressContainer;

			var percentageContainer = new MyGuiControlParent();
			percentageContainer.LayoutStyle = MyGuiControlLayoutStyle.Normal;
			percentageContainer.Layout = new MyVerticalLayoutBehavior(VRage.Utils.MyHorizontalAlignment.CENTER, null, 0f);
			progressContainer.Controls.Add(percentageContainer);

			m_percentageLabel = new MyGuiControlLabel();
			m_percentageLabel.LayoutStyle = MyGuiControlLayoutStyle.Normal;
			// Progress is scaled by 100 and truncated by the int cast, so 0.456 shows as 45%.
			m_percentageLabel.Text = $"{(int)(100f * blueprint.Progress)}%";
			percentageContainer.Controls.Add(m_percentageLabel);

			var percentageDoneLabel = new MyGuiControlLabel();
			percentageDoneLabel.LayoutStyle = MyGuiControlLayoutStyle.Normal;
			percentageDoneLabel.Text = MyTexts.GetString(MyMedievalTexts.BlueprintProgress_Done);
			percentageContainer.Controls.Add(percentageDoneLabel);

			var blocksContainer = new MyGuiControlParent();
			blocksContainer.LayoutStyle = MyGuiControlLayoutStyle.Normal;
			blocksContainer.Layout = new MyVerticalLayoutBehavior(VRage.Utils.MyHorizontalAlignment.CENTER, null, 0f);
			progressContainer.Controls.Add(blocksContainer);

			m_blockCountLabel = new MyGuiControlLabel();
			m_blockCountLabel.LayoutStyle = MyGuiControlLayoutStyle.Normal;
			// The incomplete count is also truncated: 120 blocks at progress 0.456 gives 120 *
			// 0.544 = 65.28, shown as 65/120.
			m_blockCountLabel.Text = $"{(int)(blueprint.Blueprint.NumberOfBlocks * (1f - blueprint.Progress))}/{blueprint.Blueprint.NumberOfBlocks}";
			blocksContainer.Controls.Add(m_blockCountLabel);

			var blocksTotalLabel = new MyGuiControlLabel();
			blocksTotalLabel.LayoutStyle = MyGuiControlLayoutStyle.Normal;
			blocksTotalLabel.Text = MyTexts.GetString(MyMedievalTexts.BlueprintProgress_BlocksIncomplete);
			blocksContainer.Controls.Add(blocksTotalLabel);

			// Only large-grid blueprints get a skip-layer button, so m_skipLayerButton stays null
			// for every other grid size.
			if (blueprint.Blueprint.GridSize == "LargeGrid")
			{
				m_skipLayerButton = new MyGuiControlImageButton();
				m_skipLayerButton.ApplyStyle("DecoratedPanel_Button");
				m_skipLayerButton.Text = MyTexts.GetString(MyMedievalTexts.BlueprintProgress_SkipLayer);
				m_skipLayerButton.LayoutStyle = MyGuiControlLayoutStyle.Absolute;
				m_skipLayerButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
				// The button is centred at 27% of the panel's inner width left of centre, with its
				// bottom on the panel's bottom edge plus the padding offset; the cancel button
				// mirrors it at +27%.
				m_skipLayerButton.Position = new Vector2(-0.27f * (m_mainDetailPanel.Size.X - m_mainDetailPanel.Padding.HorizontalSum), 0.5f * m_mainDetailPanel.Size.Y + m_mainDetailPanel.Padding.BottomRightOffset.Y);
				m_skipLayerButton.Size = new Vector2(270f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
				m_skipLayerButton.ButtonClicked += SkipLayerClicked;

				m_mainDetailPanel.Controls.Insert(m_mainDetailPanel.DecorationLayer, m_skipLayerButton);

				// Staged blocks are checked only when the button is created;
				// OnBlueprintProgressUpdated does not revisit the enabled state or tooltip.
				if (Controller.HasStagedBlocks)
				{
					m_skipLayerButton.Enabled = false;
					m_skipLayerButton.SetToolTip(MyMedievalTexts.BlueprintProgress_SkipLayer_HasStaged, true);
				}
			}

			m_cancelButton = new MyGuiControlImageButton();
			m_cancelButton.ApplyStyle("DecoratedPanel_Button");
			m_cancelButton.Text = MyTexts.GetString(MyMedievalTexts.BlueprintProgress_CancelButton);
			m_cancelButton.LayoutStyle = MyGuiControlLayoutStyle.Absolute;
			m_cancelButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
			m_cancelButton.Position = new Vector2(0.27f * (m_mainDetailPanel.Size.X - m_mainDetailPanel.Padding.HorizontalSum), 0.5f * m_mainDetailPanel.Size.Y + m_mainDetailPanel.Padding.BottomRightOffset.Y);
			m_cancelButton.Size = new Vector2(270f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_cancelButton.ButtonClicked += CancelBlueprintClicked;

			m_mainDetailPanel.Controls.Insert(m_mainDetailPanel.DecorationLayer, m_cancelButton);

			float horizontalBorder = 40f / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
			float topBorder = m_mainDetailPanel.Padding.Top;
			// The bottom border reserves the panel padding, the button height, and a 15-pixel
			// margin both above and below the buttons, so the stacked content never overlaps them.
			float bottomBorder = m_mainDetailPanel.Padding.Bottom + m_cancelButton.Size.Y + +2*(15f/MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

			// Content gets 40-pixel side borders and 10 pixels between stacked children.
			m_mainDetailPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.CENTER, new MyGuiBorderThickness(horizontalBorder, horizontalBorder, topBorder, bottomBorder), 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
		}

		/// <summary>
		/// Builds the dark resources panel to the left of the main panel, with a scrolling list
		/// filled by MyResourcesDataSource.
		/// </summary>
		private void CreateResourcesPanel(int padding, int sidePanelWidth)
		{
			m_resourcesPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Dark);
			m_resourcesPanel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
			m_resourcesPanel.Size = new Vector2(sidePanelWidth, 1000f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_resourcesPanel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintProgress_Resources_PanelTitle);
			m_resourcesPanel.TitleColor = Color.Orange;
			m_resourcesPanel.TitleFixedWidth = m_resourcesPanel.Size.X * 0.7f;
			// With right-top alignment, the main panel's position minus the padding puts this
			// panel's right edge 25 pixels left of the main panel's left edge, with matching top
			// edges.
			m_resourcesPanel.Position = m_mainDetailPanel.Position - new Vector2(padding / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0f);

			Controls.Add(m_resourcesPanel);

			m_resourceList = new MyList();
			// The list takes the panel's inner area and is hung top-centre from the panel's top
			// padding.
			m_resourceList.Size = m_resourcesPanel.Size - m_resourcesPanel.Padding.SizeChange;
			m_resourceList.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
			m_resourceList.Position = new Vector2(0f, -0.5f * m_resourcesPanel.Size.Y + m_resourcesPanel.Padding.Top);
			// The data source keeps its own reference to the controller, separate from the
			// Controller property that OnClosed clears.
			m_resourceList.Datasource = new MyResourcesDataSource(Controller);
			m_resourceList.Padding = 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;

			m_resourcesPanel.Controls.Insert(m_resourcesPanel.DecorationLayer, m_resourceList);
		}

		public override string GetFriendlyName()
		{
			return "Blueprint Progress Screen";
		}

		/// <summary>
		/// Removing the handler stops the controller from calling into a closed screen, and the
		/// null check makes a repeated close do nothing.
		/// </summary>
		protected override void OnClosed()
		{
			if (Controller != null)
			{
				Controller.OnProgressUpdated -= OnBlueprintProgressUpdated;
				Controller = null;
			}

			base.OnClosed();
		}

		/// <summary>
		/// After advancing a layer the build may have ended, in which case the screen closes
		/// instead of showing stale progress.
		/// </summary>
		private void SkipLayerClicked(MyGuiControlImageButton obj)
		{
			Controller.AdvanceLayer();

			//Close screen if no progress crafting in progress anymore
			if (!Controller.IsActive)
			{
				CloseScreen();
			}
		}

		/// <summary>
		/// Cancelling always closes the screen, because no active blueprint remains to display.
		/// </summary>
		private void CancelBlueprintClicked(MyGuiControlImageButton obj)
		{
			Controller.CancelActiveBlueprint();

			CloseScreen();
		}

		private void HandleCloseButtonClicked(MyGuiControlImageButton obj)
		{
			this.CloseScreen();
		}

		/// <summary>
		/// Handles the top-right button of the main panel.
		/// </summary>
		private void OnCloseClicked(MyDecoratedPanel obj)
		{
			this.CloseScreen();
		}

		/// <summary>
		/// Runs on each controller progress event and updates only the list and the two labels;
		/// everything else keeps the values from creation. The labels use the same truncating
		/// formulas as CreateMainPanel.
		/// </summary>
		private void OnBlueprintProgressUpdated()
		{
			MyBlueprintControlBlockComponent.BlueprintProgress blueprint = Controller.ActiveBlueprint.Value;
			m_resourceList.RefreshList(false);

			m_percentageLabel.Text = $"{(int)(100f * blueprint.Progress)}%";
			m_blockCountLabel.Text = $"{(int)(blueprint.Blueprint.NumberOfBlocks * (1f - blueprint.Progress))}/{blueprint.Blueprint.NumberOfBlocks}";
		}

		/// <summary>
		/// Built once for the class, copying the group separator of the culture that is current at
		/// that time and using zero decimal digits.
		/// </summary>
		private static NumberFormatInfo ResourceCountNumberFormat = new NumberFormatInfo()
		{
			NumberGroupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator,
			NumberDecimalDigits = 0,
		};

		/// <summary>
		/// Feeds MyList one row per missing resource, building each row's controls on request from
		/// the controller's current data.
		/// </summary>
		private class MyResourcesDataSource : IListDatasource
		{
			/// <summary>
			/// Reports zero rows when the controller, the active blueprint or its missing-resources
			/// collection is null.
			/// </summary>
			public int NumberOfItems => m_controller?.ActiveBlueprint?.MissingResources?.Count ?? 0;

			private MyBlueprintScreenController m_controller;

			public MyResourcesDataSource(MyBlueprintScreenController controller)
			{
				m_controller = controller;
			}

			public MyGuiControlBase GetControlForIndex(MyList list, int index)
			{
				// Skip(index).First() walks the collection from the start on every call, and
				// relies on it enumerating in the same order as when the list asked for rows; an
				// index at or past the count throws.
				KeyValuePair<MyDefinitionId, int> resource = m_controller.ActiveBlueprint.Value.MissingResources.Skip(index).First();
				// The lookup can yield null for an unknown id, which the icon and the name label
				// below both handle.
				var definition = MyInventoryItemDefinition.GetItemOrTagDefinition(resource.Key);

				Vector2 controlSize = MyGuiManager.GetNormalizedSizeFromScreenSize(new Vector2(0, 56));
				Vector2 iconSize = MyGuiManager.GetNormalizedSizeFromScreenSize(new Vector2(46, 46));

				// Only the 56-pixel height is taken from the screen-size conversion; the width is
				// the list width minus 1.2 scrollbar widths, leaving room for the scrollbar.
				controlSize.X = list.Size.X - 1.2f * list.ScrollbarSize;

				var container = new MyGuiControlParent();
				container.Size = controlSize;
				container.Border = new MyBorderStyle(true, 2, new Color(0, 0, 0, 125));
				container.Layout = new MyHorizontalLayoutBehavior(VRage.Utils.MyVerticalAlignment.CENTER, null, 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);


				var icon = new MyGuiControlImage();
				icon.Size = iconSize;
				// A found definition supplies its icon set; otherwise the icon gets a single empty
				// texture path.
				if (definition != null)
				{
					icon.SetTextures(definition.Icons);
				}
				else
				{
					icon.SetTexture("");
				}
				container.Controls.Add(icon);

				var label = new MyGuiControlLabel();
				label.AutoEllipsis = true;
				label.ScissorContent = true;
				// Unknown items show the localized unknown-item text in place of a display name.
				label.Text = definition?.DisplayNameText ?? MyTexts.GetString(MyMedievalTexts.BlueprintProgress_UnknownItem);
				// The name wraps at 70% of the width left beside the icon, and AutoEllipsis with
				// scissoring keeps long names inside the row.
				label.Wordwrap((controlSize.X - iconSize.X) * 0.7f);
				container.Controls.Add(label);

				var countLabel = new MyGuiControlLabel();
				countLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER;
				// The count gets an "x" suffix, so 12 missing items show as "12x".
				countLabel.Text = resource.Value.ToString(ResourceCountNumberFormat) + "x";
				countLabel.LayoutStyle = MyGuiControlLayoutStyle.Absolute;
				// Right-aligned at half the container width from its centre, less 10 pixels, so
				// the count sits just inside the row's right edge outside the horizontal layout.
				countLabel.Position = new Vector2(0.5f * container.Size.X - 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0f);
				container.Controls.Add(countLabel);

				return container;
			}
		}
	}
}
