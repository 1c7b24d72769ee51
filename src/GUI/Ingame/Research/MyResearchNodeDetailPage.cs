/*
 * Shows one research node as a book page, with a title, a description, a grid of required parent
 * nodes, a grid of the definitions it unlocks, and a button that starts or shows the linked quest.
 * SetDisplayedResearch is the central refresh. It fills the controls and both grids, then
 * RefreshInternals sizes and stacks them, and then OnDisplayedResearchChanged is raised.
 * OnPageOpened subscribes to the static quest-started event and OnPageClosed unsubscribes. The
 * handler redraws the page and, if StartQuest set m_openLogOnStart, opens the quest log.
 * Double-clicking a requirement moves the page to that parent node.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Medieval.Definitions.Block;
using Medieval.Definitions.Crafting;
using Medieval.Definitions.Quests;
using Medieval.Definitions.Research;
using Medieval.Entities.Components.Quests;
using Medieval.GUI.Ingame.Common;
using Medieval.GUI.Ingame.QuestLog;
using Medieval.GameSystems.Research;
using Sandbox.Definitions;
using Sandbox.Engine.Utils;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Localization;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRage;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Research
{
    /// <summary>
    /// Builds its content inside m_list and m_listPanel from the base list page, with the interact
    /// button sitting outside that scrolling list.
    /// </summary>
    public class MyResearchNodeDetailPage : MyBookListPage
    {
        /// <summary>
        /// The node being shown, or null when the page is blank. It is kept across page close and
        /// open so that OnPageOpened and RefreshContents can redraw it.
        /// </summary>
        private MyResearchNodeDefinition m_displayedResearch;
        private MyResearchComponent m_researchComponent;

        /// <summary>
        /// Fetched lazily from the local character on first use. Once it is non-null, the cached
        /// component is reused and never read again.
        /// </summary>
        private MyResearchComponent ResearchComponent
        {
            get
            {
                if (m_researchComponent == null)
                {
                    m_researchComponent =
                        MySession.Static.LocalCharacter.Get<MyResearchComponent>();
                }

                return m_researchComponent;
            }
        }

        private MyGuiControlImage m_questIcon;
        private MyGuiControlImage m_iconOverlay;
        private MyGuiControlLabel m_descriptionHeader;
        private MyGuiControlMultilineText m_descriptionMessage;

        private MyGuiControlLabel m_requirementsHeader;
        private MyGuiControlParent m_requirementsParent;
        private MyGrid m_requirementsGrid;

        private MyGuiControlLabel m_rewardsHeader;
        private MyGuiControlParent m_rewardsParent;
        private MyGrid m_rewardsGrid;

        private MyGuiControlImageButton m_interactButton;

        /// <summary>
        /// Tint applied to the description, requirements and unlocks header labels.
        /// </summary>
        private Color DefaultColor = ColorExtensions.HexToColor("3C2000");

        /// <summary>
        /// Set by StartQuest(openLog: true) when it starts a quest. The next quest-started callback
        /// reads it and clears it before opening the log.
        /// </summary>
        private bool m_openLogOnStart = false;

        /// <summary>
        /// Creates every control once and leaves it hidden. Visibility, sizes and positions are
        /// decided later by SetDisplayedResearch and RefreshInternals.
        /// </summary>
        public MyResearchNodeDetailPage(bool addTitleLabel = true)
            : base(addTitleLabel)
        {
            MyGuiCompositeTexture vScrollTexture;
            // Each skin texture lookup falls back to a built-in constant when the current skin has
            // no entry with that name.
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out vScrollTexture))
            {
                vScrollTexture = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
            }

            MyGuiCompositeTexture vScrollHighlight;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out vScrollHighlight))
            {
                vScrollHighlight = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
            }

            MyGuiCompositeTexture vScrollBackground;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out vScrollBackground))
            {
                vScrollBackground = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
            }

            MyGuiCompositeTexture backgroundTex;
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookElementBackground"), out backgroundTex))
            {
                backgroundTex = MyGuiConstants.TEXTURE_HIGHLIGHT_DARK;
            }

            // Controls go into m_list in display order: description header and text, requirements
            // header and panel, unlocks header and panel.
            m_descriptionHeader = new MyGuiControlLabel();
            m_descriptionHeader.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_descriptionHeader.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
            m_descriptionHeader.ColorMask = DefaultColor;
            m_descriptionHeader.Text = MyTexts.GetString(MyMedievalTexts.DisplayName_ResearchDetail_Description);
            m_descriptionHeader.Visible = false;
            m_list.Controls.Add(m_descriptionHeader);

            // Multiline text box at 0.8 text scale with a 0.01 border on every side. It scrolls
            // its own content instead of growing.
            m_descriptionMessage = new MyGuiControlMultilineText(
                null,
                null,
                null,
                MyStringHash.GetOrCompute("ResearchInfoText"),
                null,
                0.8f,
                MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP,
                null,
                true,
                MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                null,
                false,
                false,
                null,
                new MyGuiBorderThickness(
                    0.01f,
                    0.01f,
                    0.01f,
                    0.01f));

            m_descriptionMessage.ApplyFontStyle(MyStringId.GetOrCompute("ResearchInfoText"));
            m_descriptionMessage.OriginAlign =
                MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_descriptionMessage.Visible = false;
            // Moves the text box's scrollbar 0.012 down and shortens it by 0.025 relative to the
            // box.
            m_descriptionMessage.ScrollbarPositionOffset = new Vector2(0.0f, 0.012f);
            m_descriptionMessage.ScrollbarSizeChange = new Vector2(0.0f, -0.025f);
            m_descriptionMessage.ApplyScrollbarStyle(
                vScrollTexture,
                vScrollHighlight,
                vScrollBackground,
                new Color(255, 225, 178));
            m_descriptionMessage.BackgroundTexture = backgroundTex;
            m_list.Controls.Add(m_descriptionMessage);

            m_requirementsHeader = new MyGuiControlLabel();
            m_requirementsHeader.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_requirementsHeader.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
            m_requirementsHeader.ColorMask = DefaultColor;
            m_requirementsHeader.Text = MyTexts.GetString(MyMedievalTexts.DisplayName_ResearchDetail_Requirements);
            m_requirementsHeader.Visible = false;
            m_list.Controls.Add(m_requirementsHeader);

            m_requirementsParent = new MyGuiControlParent();
            m_requirementsParent.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_requirementsParent.Visible = false;
            m_requirementsParent.BackgroundTexture = backgroundTex;
            m_list.Controls.Add(m_requirementsParent);

            // Starts as a 6 by 1 grid. SetDisplayedResearch recalculates the row count from the
            // number of parent nodes and resizes the grid to fit.
            m_requirementsGrid = new MyGrid();
            m_requirementsGrid.ApplyStyle(
                MyStringId.GetOrCompute("ResearchGrid"));
            m_requirementsGrid.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
            m_requirementsGrid.ColumnsCount = 6;
            m_requirementsGrid.RowsCount = 1;
            m_requirementsGrid.SizeToFit();
            m_requirementsGrid.Renderer = new MyGridItemRendererBase();
            m_requirementsGrid.ShowEmptySlots = MyGrid.GridEmptyItemMode.DEFAULT_SLOTS_VISIBLE_ENABLED;
            // Double-clicking a requirement switches the page to that parent node.
            m_requirementsGrid.ItemDoubleClicked += m_requirementsGrid_ItemDoubleClicked;
            m_requirementsParent.Controls.Add(m_requirementsGrid);

            m_rewardsHeader = new MyGuiControlLabel();
            m_rewardsHeader.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_rewardsHeader.ApplyStyle(MyStringId.GetOrCompute("ResearchHeaderLabel"));
            m_rewardsHeader.ColorMask = DefaultColor;
            m_rewardsHeader.Text = MyTexts.GetString(MyMedievalTexts.DisplayName_ResearchDetail_Unlocks);
            m_rewardsHeader.Visible = false;
            m_list.Controls.Add(m_rewardsHeader);

            m_rewardsParent = new MyGuiControlParent();
            m_rewardsParent.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_rewardsParent.Visible = false;
            m_rewardsParent.BackgroundTexture = backgroundTex;
            m_list.Controls.Add(m_rewardsParent);

            m_rewardsGrid = new MyGrid();
            m_rewardsGrid.ApplyStyle(
                MyStringId.GetOrCompute("ResearchGrid"));
            m_rewardsGrid.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
            m_rewardsGrid.ColumnsCount = 6;
            m_rewardsGrid.RowsCount = 1;
            m_rewardsGrid.SizeToFit();
            m_rewardsGrid.Renderer = new MyGridItemRendererBase();
            m_rewardsGrid.ShowEmptySlots = MyGrid.GridEmptyItemMode.DEFAULT_SLOTS_VISIBLE_ENABLED;
            // The unlocks grid has selection turned off and no double-click handler, so it only
            // displays items and tooltips.
            m_rewardsGrid.SelectionEnabled = false;
            m_rewardsParent.Controls.Add(m_rewardsGrid);

            // Added to the page's own Controls rather than m_list, so it stays outside the
            // scrolling list. It is anchored by its bottom centre at half the page height.
            m_interactButton = new MyGuiControlImageButton(
                "Button",
                new Vector2(0f, Size.Y / 2f),
                null,
                null,
                MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM,
                null,
                null,
                1.08f,
                MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                MyGuiControlHighlightType.WHEN_CURSOR_OVER);

            m_interactButton.ApplyStyle(MyStringId.GetOrCompute("BookButton"));
            // 180 by 40 optimal-resolution pixels, converted to normalized GUI units.
            m_interactButton.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_interactButton.SetTextAndTooltip(MyMedievalTexts.DisplayName_ResearchDetail_StartQuest);
            m_interactButton.Visible = false;
            m_interactButton.ButtonClicked += OnInteractButtonClicked;
            Controls.Add(m_interactButton);
        }

        /// <summary>
        /// Any resize reruns the layout so the list width and panel height follow the new page
        /// size.
        /// </summary>
        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();

            RefreshInternals();
        }

        /// <summary>
        /// Sizes the sections first, then positions them, stacking each one under the previous
        /// control. It reads the grid item counts, so the grids must already be filled and resized
        /// when it runs. With both grids empty, the list height is 0.03 + 0.12 + 0.01 + 0.01 =
        /// 0.17.
        /// </summary>
        private void RefreshInternals()
        {
            // Leaves room for the panel's vertical scrollbar plus a 0.005 margin.
            float listWidth = Size.X - m_listPanel.ScrollbarVSizeX - 0.005f;

            float currentY = 0f;

            var gridItems = m_requirementsGrid.GetItemsCount();
            var showRequirements = gridItems > 0;
            gridItems = m_rewardsGrid.GetItemsCount();
            var showRewards = gridItems > 0;

            // A section is shown only when its grid has at least one item.
            m_requirementsHeader.Visible = showRequirements;
            m_requirementsParent.Visible = showRequirements;
            m_rewardsHeader.Visible = showRewards;
            m_rewardsParent.Visible = showRewards;

            m_descriptionHeader.Size = new Vector2(listWidth, 0.03f);
            currentY += m_descriptionHeader.Size.Y;

            // The description keeps a fixed 0.12 height whatever the text length.
            m_descriptionMessage.Size = new Vector2(listWidth, 0.12f);
            currentY += m_descriptionMessage.Size.Y + 0.01f;

            if (showRequirements)
            {
                m_requirementsHeader.Size = new Vector2(listWidth, 0.03f);
                // Each grid panel is 0.02 taller than its grid, which leaves padding around the
                // centred grid.
                m_requirementsParent.Size = new Vector2(listWidth, m_requirementsGrid.Size.Y + 0.02f);
                currentY += m_requirementsHeader.Size.Y + m_requirementsParent.Size.Y + 0.01f;
            }

            if (showRewards)
            {
                m_rewardsHeader.Size = new Vector2(listWidth, 0.03f);
                m_rewardsParent.Size = new Vector2(listWidth, m_rewardsGrid.Size.Y + 0.02f);
                currentY += m_rewardsHeader.Size.Y + m_rewardsParent.Size.Y + 0.01f;
            }

            currentY += 0.01f;

            // The list's height is the sum gathered in currentY, including the 0.01 gaps between
            // sections and a 0.01 bottom padding.
            m_list.Size = new Vector2(listWidth, currentY);

            MyGuiControlBase prevControl = null;

            // Places the first control at the list's top-left corner, measured from the list's
            // centre.
            m_descriptionHeader.Position = new Vector2(
                -m_list.Size.X / 2f,
                -m_list.Size.Y / 2);

            prevControl = m_descriptionHeader;

            m_descriptionMessage.Position = new Vector2(
                prevControl.Position.X,
                prevControl.Position.Y + prevControl.Size.Y);
            prevControl = m_descriptionMessage;

            if (showRequirements)
            {
                // Extra 0.01 gap before each header after the description, matching the 0.01 added
                // to currentY for the section above.
                m_requirementsHeader.Position = new Vector2(
                    prevControl.Position.X,
                    prevControl.Position.Y + prevControl.Size.Y + 0.01f);
                prevControl = m_requirementsHeader;

                m_requirementsParent.Position = new Vector2(
                    prevControl.Position.X,
                    prevControl.Position.Y + prevControl.Size.Y);
                prevControl = m_requirementsParent;
            }

            if (showRewards)
            {
                m_rewardsHeader.Position = new Vector2(
                    prevControl.Position.X,
                    prevControl.Position.Y + prevControl.Size.Y + 0.01f);
                prevControl = m_rewardsHeader;

                m_rewardsParent.Position = new Vector2(
                    prevControl.Position.X,
                    prevControl.Position.Y + prevControl.Size.Y);
                prevControl = m_rewardsParent;
            }

            // Re-anchored here because the page height may have changed since the constructor ran.
            m_interactButton.Position = new Vector2(0f, Size.Y / 2f);

            // The scroll panel gets the page height minus the title, the button and a 0.03 margin,
            // then recomputes its internals at that size.
            m_listPanel.Size = new Vector2(Size.X, Size.Y - m_titleLabel.Size.Y - m_interactButton.Size.Y - 0.03f);
            m_listPanel.RefreshInternals();
        }

        /// <summary>
        /// The subscription to the static event must be paired with the unsubscribe in
        /// OnPageClosed. Otherwise a closed page would keep reacting to quests. Redraws in case the
        /// research or quest state changed while the page was closed.
        /// </summary>
        public override void OnPageOpened()
        {
            base.OnPageOpened();

            MyQuestEntityComponent.OnQuestStarted += MyQuestEntityComponent_OnQuestStarted;

            SetDisplayedResearch(m_displayedResearch);
        }

        public override void OnPageClosed()
        {
            base.OnPageClosed();

            MyQuestEntityComponent.OnQuestStarted -= MyQuestEntityComponent_OnQuestStarted;
        }

        public override IReadOnlyList<MyBookmark> GetBookmarks()
        {
            // This page offers no bookmarks and returns a new empty list on each call.
            return new List<MyBookmark>();
        }

        /// <summary>
        /// Null blanks the page and hides every section. Otherwise it rebuilds the title,
        /// description, button state and both grids. Both paths raise OnDisplayedResearchChanged
        /// with the previous and new node, even when they are the same node.
        /// </summary>
        public void SetDisplayedResearch(MyResearchNodeDefinition researchNode)
        {
            var prevDisplayedResearch = m_displayedResearch;
            m_displayedResearch = researchNode;

            if (m_displayedResearch == null)
            {
                SetTitle("");
                m_descriptionHeader.Visible = false;
                m_descriptionMessage.Visible = false;
                m_requirementsHeader.Visible = false;
                m_requirementsParent.Visible = false;
                m_rewardsHeader.Visible = false;
                m_rewardsParent.Visible = false;
                m_interactButton.Visible = false;

                OnDisplayedResearchChanged?.Invoke(prevDisplayedResearch, m_displayedResearch);
                return;
            }

            SetTitle(researchNode.DisplayNameText);
            m_descriptionHeader.Visible = true;
            m_descriptionMessage.Visible = true;
            m_interactButton.Visible = true;

            m_descriptionMessage.Text = new StringBuilder(researchNode.DescriptionText);

            // The quest component may be missing, in which case isActiveQuest below stays false.
            MyQuestEntityComponent questComponent =
                (MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>());
            // Button states: with no Research, it reads "start quest" and is disabled. When
            // already researched or the quest is active, it reads "go to quest" and is enabled.
            // Otherwise it reads "start quest" and is enabled only when the node reports itself
            // available.
            if (researchNode.Research.HasValue)
            {
                bool isResearched = ResearchComponent.IsUnlocked(researchNode.Research.Value);
                bool isActiveQuest = questComponent != null && researchNode.Quest.HasValue &&
                                     questComponent.IsQuestActive(researchNode.Quest.Value.SubtypeId);
                if (isResearched || isActiveQuest)
                {
                    m_interactButton.SetTextAndTooltip(MyMedievalTexts.DisplayName_ResearchDetail_GoToQuest);
                    m_interactButton.Enabled = true;
                }
                else
                {
                    m_interactButton.SetTextAndTooltip(
                        MyMedievalTexts.DisplayName_ResearchDetail_StartQuest,
                        true);
                    var currentIsAvailable = researchNode.IsAvailable(ResearchComponent);
                    m_interactButton.Enabled = currentIsAvailable;
                }
            }
            else
            {
                m_interactButton.SetTextAndTooltip(
                    MyMedievalTexts.DisplayName_ResearchDetail_StartQuest,
                    true);
                m_interactButton.Enabled = false;
            }

            // The grid is cleared first so items from the previously shown node do not remain.
            m_requirementsGrid.Clear();
            // External parents are added only inside this check. A node with an empty ParentNodes
            // list therefore shows no requirements even if it has external parents.
            if (researchNode.ParentNodes.Count > 0)
            {
                foreach (MyResearchNodeDefinition parentNode in researchNode.ParentNodes)
                {
                    MyGrid.Item item = new MyGrid.Item();
                    item.Icons = parentNode.Icons;
                    item.UserData = parentNode;
                    item.Tooltip = CreateParentItemTooltip(parentNode);
                    // Unlocked parents are drawn white and locked ones red. Nodes without a
                    // Research id keep the item's default colour.
                    if (parentNode.Research.HasValue)
                    {
                        item.Color = ResearchComponent.IsUnlocked(parentNode.Research.Value)
                            ? Color.White
                            : ColorExtensions.HexToColor("#A00000");
                    }

                    m_requirementsGrid.Add(item, 0);
                }

                foreach (MyResearchNodeDefinition parentNode in researchNode.ExternalParentNodes)
                {
                    MyGrid.Item item = new MyGrid.Item();
                    item.Icons = parentNode.Icons;
                    item.UserData = parentNode;
                    item.Tooltip = CreateParentItemTooltip(parentNode);
                    if (parentNode.Research.HasValue)
                    {
                        item.Color = ResearchComponent.IsUnlocked(parentNode.Research.Value)
                            ? Color.White
                            : ColorExtensions.HexToColor("#A00000");
                    }

                    m_requirementsGrid.Add(item, 0);
                }
            }

            // Rows are recalculated and the grid resized before RefreshInternals reads its height.
            m_requirementsGrid.RecalculateRowsCount();
            m_requirementsGrid.SizeToFit();

            m_rewardsGrid.Clear();
            if (researchNode.Research.HasValue)
            {
                // Rewards are grouped by display name. The first definition with a given name gets
                // a grid item and a tooltip. Later ones with the same name add no item. When
                // ENABLE_NON_PUBLIC_GUI_ELEMENTS is on, only their id is appended to that first
                // tooltip. For example, three entries all named "Plank" give one icon, and the
                // tooltip lists the other two ids.
                Dictionary<string, MyTooltip> seenDisplayNames = new Dictionary<string, MyTooltip>();

                var entries =
                    MyDefinitionManager
                        .Get<MyResearchDefinition>(researchNode.Research.Value)
                        .Entries;
                foreach (var entry in entries)
                {
                    var definition = GetDefinition(entry);
                    // Entries that resolve to none of the three definition types handled by
                    // GetDefinition are skipped.
                    if (definition == null)
                    {
                        continue;
                    }

                    MyTooltip tooltip = null;
                    if (!seenDisplayNames.TryGetValue(definition.DisplayNameText, out tooltip))
                    {
                        tooltip = CreateUnlockedItemTooltip(definition);
                        seenDisplayNames[definition.DisplayNameText] = tooltip;
                    }
                    else
                    {
                        if (MyFakes.ENABLE_NON_PUBLIC_GUI_ELEMENTS)
                        {
                            if (definition.Id.TypeId != MyObjectBuilderType.Invalid)
                            {
                                tooltip.AddLine(
                                    $"[Id: {definition.Id.ToString()}]",
                                    0.8f,
                                    MyGuiConstants.DEBUG_FONT_ID,
                                    Color.Yellow);
                            }
                        }

                        continue;
                    }

                    MyGrid.Item item = new MyGrid.Item();
                    item.Icons = definition.Icons;
                    item.UserData = definition;
                    item.Tooltip = tooltip;

                    m_rewardsGrid.Add(item, 0);
                }
            }

            m_rewardsGrid.RecalculateRowsCount();
            m_rewardsGrid.SizeToFit();

            // Layout runs after both grids are sized. The change event comes last so listeners see
            // the finished page.
            RefreshInternals();

            OnDisplayedResearchChanged?.Invoke(prevDisplayedResearch, m_displayedResearch);
        }

        /// <summary>
        /// Looks up the id as a buildable block, then a crafting recipe, then an inventory item,
        /// and returns the first non-null match. The earlier type wins when more than one matches.
        /// Returns null if none match.
        /// </summary>
        private MyVisualDefinitionBase GetDefinition(MyDefinitionId definitionId)
        {
            {
                var itemDef =
                    MyDefinitionManager
                        .Get<MyBuildableBlockDefinition>(definitionId);
                if (itemDef != null)
                {
                    return itemDef;
                }
            }
            {
                var itemDef =
                    MyDefinitionManager
                        .Get<MyCraftingRecipeDefinition>(definitionId);
                if (itemDef != null)
                {
                    return itemDef;
                }
            }
            {
                var itemDef =
                    MyDefinitionManager
                        .Get<MyInventoryItemDefinition>(definitionId);
                if (itemDef != null)
                {
                    return itemDef;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the tooltip in this order: title, a red warning if the node has a Research id
        /// that is not unlocked, the description if it is not empty, a blank line, the localized
        /// go-to-parent hint, and the id in debug builds. Null input gives a null tooltip. It is an
        /// instance method because the unlock check needs ResearchComponent.
        /// </summary>
        public MyTooltip CreateParentItemTooltip(MyVisualDefinitionBase definition)
        {
            if (definition == null)
            {
                return null;
            }

            MyTooltip tooltip = new MyTooltip();

            tooltip.AddTitle(definition.DisplayNameText);
            MyResearchNodeDefinition parentNode = definition as MyResearchNodeDefinition;
            if (parentNode != null && parentNode.Research.HasValue && !ResearchComponent.IsUnlocked(parentNode.Research.Value))
            {
                tooltip.AddLine(
                    "This research is not yet unlocked!",
                    0.8f,
                    MyStringHash.GetOrCompute("VollkornRegularPlain"),
                    ColorExtensions.HexToColor("#A00000"));
            }
            if (!string.IsNullOrEmpty(definition.DescriptionText))
            {
                tooltip.AddLine(definition.DescriptionText);
            }

            tooltip.AddLine("");
            tooltip.AddLine(
                MyTexts
                    .GetString(
                        MyMedievalTexts
                            .DisplayName_ResearchDetail_GoToParent_Tooltip));

            // The id line is added only when ENABLE_NON_PUBLIC_GUI_ELEMENTS is on and the
            // definition has a valid type id.
            if (MyFakes.ENABLE_NON_PUBLIC_GUI_ELEMENTS)
            {
                if (definition.Id.TypeId != MyObjectBuilderType.Invalid)
                {
                    tooltip.AddLine("");
                    tooltip.AddLine(
                        $"[Id: {definition.Id.ToString()}]",
                        0.8f,
                        MyGuiConstants.DEBUG_FONT_ID,
                        Color.Yellow);
                }
            }

            return tooltip;
        }

        /// <summary>
        /// Same layout as the parent tooltip but without the lock warning and navigation hint. It
        /// is static because it uses no page state. Null input gives null.
        /// </summary>
        public static MyTooltip CreateUnlockedItemTooltip(MyVisualDefinitionBase definition)
        {
            if (definition == null)
            {
                return null;
            }

            MyTooltip tooltip = new MyTooltip();

            tooltip.AddTitle(definition.DisplayNameText);
            if (!string.IsNullOrEmpty(definition.DescriptionText))
            {
                tooltip.AddLine(definition.DescriptionText);
            }
            

            if (MyFakes.ENABLE_NON_PUBLIC_GUI_ELEMENTS)
            {
                if (definition.Id.TypeId != MyObjectBuilderType.Invalid)
                {
                    tooltip.AddLine("");
                    tooltip.AddLine(
                        $"[Id: {definition.Id.ToString()}]",
                        0.8f,
                        MyGuiConstants.DEBUG_FONT_ID,
                        Color.Yellow);
                }
            }

            return tooltip;
        }

        /// <summary>
        /// Each requirement item stores its node in UserData when created, so the cast recovers it.
        /// If the cast gives null, SetDisplayedResearch blanks the page.
        /// </summary>
        private void m_requirementsGrid_ItemDoubleClicked(MyGrid requirementsGrid, MyGrid.EventArgs eventArgs)
        {
            var item = requirementsGrid.GetItemAt(eventArgs.ItemIndex);
            var definition = item.UserData as MyResearchNodeDefinition;
            SetDisplayedResearch(definition);
        }

        /// <summary>
        /// The event is static, so this runs for any quest started by any quest component while the
        /// page is open. First it refreshes the button state. Then, if a log open is pending, it
        /// consumes the flag and shows the quest that just started, whichever quest that is.
        /// </summary>
        private void MyQuestEntityComponent_OnQuestStarted(
            MyQuestEntityComponent questComponent,
            MyStringHash questSubtypeId)
        {
            SetDisplayedResearch(m_displayedResearch);

            if (m_openLogOnStart)
            {
                m_openLogOnStart = false;

                var currentQuest = questComponent.GetActiveQuest(questSubtypeId);
                var currentQuestDef = MyDefinitionManager.Get<MyQuestDefinition>(questSubtypeId);
                OpenLog(currentQuestDef, currentQuest);
            }
        }

        /// <summary>
        /// Button clicks never request the log on start. A newly started quest stays on this page,
        /// while an active or completed quest opens the log directly in StartQuest.
        /// </summary>
        private void OnInteractButtonClicked(MyGuiControlImageButton obj)
        {
            StartQuest();
        }

        /// <summary>
        /// Does nothing without a node or Research id. Without a linked quest or quest component,
        /// it unlocks the research directly. Otherwise it starts the quest if it is neither active
        /// nor completed, or opens the log if it is either.
        /// </summary>
        public void StartQuest(bool openLog = false)
        {
            if (m_displayedResearch == null)
            {
                return;
            }

            if (!m_displayedResearch.Research.HasValue)
            {
                return;
            }

            MyDefinitionId researchId = m_displayedResearch.Research.Value;

            MyQuestEntityComponent questComponent =
                (MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>());

            if (!m_displayedResearch.Quest.HasValue || questComponent == null)
            {
                // No quest associated
                MyResearchComponent researchComponent =
                    MySession.Static.LocalCharacter.Get<MyResearchComponent>();
                if (researchComponent != null)
                {
                    if (!researchComponent.IsUnlocked(researchId))
                    {
                        researchComponent.Unlock(researchId);
                    }
                }

                return;
            }

            MyDefinitionId questId = m_displayedResearch.Quest.Value;
            MyQuestDefinition questDef = MyDefinitionManager.Get<MyQuestDefinition>(questId);
            // activeQuest and isCompleted are read once before StartQuest. Because of this, the
            // two branches below never both run in a single call.
            var activeQuest = questComponent.GetActiveQuest(questId.SubtypeId);

            bool isCompleted = questComponent.IsQuestCompleted(questId.SubtypeId);
            if (activeQuest == null && !isCompleted)
            {
                if (openLog)
                {
                    // The log is opened later by the quest-started handler, once the started quest
                    // exists.
                    m_openLogOnStart = true;
                }

                questComponent.StartQuest(questId.SubtypeId);
            }

            if (activeQuest != null || isCompleted)
            {
                OpenLog(questDef, activeQuest);
            }
        }

        /// <summary>
        /// Works only when the owning book is a MyHandbookScreen. It switches to the quest pages,
        /// shows the completed-quest list when activeQuest is null, and then displays the quest on
        /// the right page.
        /// </summary>
        private void OpenLog(MyQuestDefinition questDef, MyQuest activeQuest)
        {
            // Switch to quest log tab
            MyHandbookScreen handbook = Book as MyHandbookScreen;
            if (handbook != null)
            {
                handbook.SwitchToPage(MyHandbookScreen.InitialPage.Quests);

                if (activeQuest == null)
                {
                    // Hack: Switch list page to completed quests
                    MyQuestListPage listPage = handbook.LeftPage as MyQuestListPage;
                    if (listPage != null)
                    {
                        listPage.ShowCompletedQuests();
                    }
                }

                MyQuestInformationPage infoPage = handbook.RightPage as MyQuestInformationPage;
                if (infoPage != null)
                {
                    infoPage.DisplayQuest(questDef, activeQuest);
                }
            }
        }

        /// <summary>
        /// Redraws the current node, or the blank page if it is null.
        /// </summary>
        public override void RefreshContents()
        {
            SetDisplayedResearch(m_displayedResearch);
        }

        /// <summary>
        /// Receives the node shown before and after a SetDisplayedResearch call. Either may be
        /// null, and the two may be equal.
        /// </summary>
        public delegate void DisplayedResearchChangedDelegate(
            MyResearchNodeDefinition oldResearch,
            MyResearchNodeDefinition newResearch);

        public event DisplayedResearchChangedDelegate OnDisplayedResearchChanged;
    }
}
