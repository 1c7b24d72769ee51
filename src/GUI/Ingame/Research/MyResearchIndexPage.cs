/*
 * Shows the left-hand research book page as a one-column table that lists either every research
 * tree definition or, once a tree is opened, that tree's nodes grouped under section-header rows.
 * m_data is the backing list: RefreshContents rebuilds it from DisplayedResearch, and the base
 * table reads it through GetNumberOfRows and GetRowAtIndex. Selecting a row passes the chosen tree
 * or node to one of two owned detail pages and makes that page the book's right page.
 * Double-clicks and the tree page's button open a tree or start a node's quest. Static quest and
 * research events are subscribed in OnPageOpened and removed in OnPageClosed, so these refreshes
 * run only while the page is open.
 */
using Medieval.Definitions.Quests;
using Medieval.Definitions.Research;
using Medieval.Entities.Components.Quests;
using Medieval.GameSystems.Research;
using Medieval.GUI.Ingame.Common;
using Sandbox;
using Sandbox.Engine.Utils;
using Sandbox.Game;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.GUI;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.ObjectBuilder;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Research
{
    public class MyResearchIndexPage : MyBookTablePage
    {
        /// <summary>
        /// Null means the table lists all research trees, and a tree means it lists that tree's
        /// nodes. Every path that changes it calls RefreshContents afterwards so that m_data
        /// follows.
        /// </summary>
        public MyResearchTreeDefinition DisplayedResearch { get; private set; } = null;
        /// <summary>
        /// Section-header entries inserted into m_data. They are plain visual definitions with no
        /// icon, which GetRowAtIndex uses to style them as non-highlightable titles.
        /// </summary>
        private MyVisualDefinitionBase m_available;
        private MyVisualDefinitionBase m_unavailable;
        private MyVisualDefinitionBase m_completed;

        /// <summary>
        /// Reused list that GetBookmarks clears and refills on each call.
        /// </summary>
        private List<MyBookmark> m_bookmarks = new List<MyBookmark>();
        private MyBookmark m_indexBookmark;
        private MyResearchComponent m_researchComponent;
        /// <summary>
        /// Row source for the table: entry i is row i, which lets the node page's change handler
        /// map a definition back to a row index.
        /// </summary>
        private List<MyVisualDefinitionBase> m_data = new List<MyVisualDefinitionBase>();
        private MyResearchNodeDetailPage m_nodeDetailPage = null;
        private MyResearchTreeDetailPage m_treeDetailPage = null;

        public MyResearchIndexPage(bool addTitleLabel = true) : base(1, addTitleLabel)
        {
            // Both detail pages are created once and reused, and their events are handled here so
            // navigation on the right page is reflected in the table.
            m_nodeDetailPage = new MyResearchNodeDetailPage(addTitleLabel: true);
            m_nodeDetailPage.OnDisplayedResearchChanged += m_nodeDetailPage_OnDisplayedResearchChanged;

            m_treeDetailPage = new MyResearchTreeDetailPage(addTitleLabel: true);
            m_treeDetailPage.OnShowTreeClicked += m_treeDetailPage_OnShowTreeClicked;

            Table.SetCustomColumnWidths(new[] { 1f });
            Table.HeaderVisible = false;
            Table.SetColumnName(0, MyTexts.Get(MyMedievalTexts.ResearchScreen_Index_Subject));
            Table.ApplyStyle(MyStringId.GetOrCompute("ResearchIndex"));

            // Bookmarking to the index
            m_indexBookmark = new MyBookmark(MyStringHash.GetOrCompute("Index"));
            m_indexBookmark.LeftPage = this;
            m_indexBookmark.RightPage = m_nodeDetailPage;
            m_indexBookmark.OnBookmarkClicked += bookmark_OnBookmarkClicked;
            m_indexBookmark.Style = MyBookmark.BookmarkStyle.Left;
            // Pixel offset divided by GUI_OPTIMAL_SIZE to get the bookmark position in the GUI's
            // relative units.
            m_indexBookmark.Position = new Vector2(-648f, -318f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_indexBookmark.ColorMask = new Color(0.7294118f, 1f, 0f, 1f);
            m_indexBookmark.Tooltip = MyMedievalTexts.ResearchScreen_Index_Tooltip;
            m_indexBookmark.ButtonIcon = @"Textures/GUI/Icons/Research.png";
            // The index bookmark starts as the default, but GetBookmarks later sets
            // DefaultBookmark back to null.
            DefaultBookmark = m_indexBookmark;
            m_bookmarks.Add(m_indexBookmark);

            // Section headers
            m_available = new MyVisualDefinitionBase()
            {
                DisplayNameEnum = MyMedievalTexts.ResearchIndex_Available,
                DescriptionEnum = MyMedievalTexts.ResearchIndex_Available_Tooltip
            };
            m_unavailable = new MyVisualDefinitionBase()
            {
                DisplayNameEnum = MyMedievalTexts.ResearchIndex_Unavailable,
                DescriptionEnum = MyMedievalTexts.ResearchIndex_Unavailable_Tooltip
            };
            m_completed = new MyVisualDefinitionBase()
            {
                DisplayNameEnum = MyMedievalTexts.ResearchIndex_Completed,
                DescriptionEnum = MyMedievalTexts.ResearchIndex_Completed_Tooltip
            };
        }

        /// <summary>
        /// Keeps the table selection in step when the node page moves to another node. If the
        /// selected row doesn't already hold newResearch, it scans m_data in order and selects and
        /// scrolls to the first matching row. If the node is not in the current list, for example
        /// while trees are shown, the selection is left alone.
        /// </summary>
        private void m_nodeDetailPage_OnDisplayedResearchChanged(MyResearchNodeDefinition oldResearch, MyResearchNodeDefinition newResearch)
        {
            // Skipping when the selection already matches avoids re-selecting the row the user has
            // just clicked.
            if ((Table.SelectedRow?.UserData as MyResearchNodeDefinition) != newResearch)
            {
                for (int i = 0; i < m_data.Count; ++i)
                {
                    if (m_data[i] == newResearch)
                    {
                        Table.SelectedRowIndex = i;
                        Table.ScrollToSelection();
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Fetches the research component from the local character on every open, because the
        /// availability and unlock checks in RefreshContents and GetRowAtIndex read it. It then
        /// always returns to the tree list, shows the first tree on the right page and selects row
        /// 0 to match.
        /// </summary>
        public override void OnPageOpened()
        {
            base.OnPageOpened();

            m_researchComponent = MySession.Static.LocalCharacter.Get<MyResearchComponent>();
            // These subscriptions are paired with the removals in OnPageClosed. Without that
            // pairing, handlers would pile up across openings.
            MyQuestEntityComponent.OnQuestStarted += MyQuestEntityComponent_OnQuestStarted;
            MyResearchComponent.OnResearchUnlocked += MySessionComponentResearch_OnResearchUnlocked;

            DisplayedResearch = null; // Show the list of research trees
            RefreshContents();
            // In tree mode m_data holds only tree definitions, so its first entry is row 0, the
            // row selected below.
            var researchTree = m_data.First() as MyResearchTreeDefinition;
            if (m_treeDetailPage != null && researchTree != null)
            {
                m_treeDetailPage.SetDisplayedResearch(researchTree);
                Book.SetRightPage(m_treeDetailPage);
                Table.SelectedRowIndex = 0;
            }
        }

        public override void OnPageClosed()
        {
            base.OnPageClosed();
            MyQuestEntityComponent.OnQuestStarted -= MyQuestEntityComponent_OnQuestStarted;
            MyResearchComponent.OnResearchUnlocked -= MySessionComponentResearch_OnResearchUnlocked;
        }

        /// <summary>
        /// Does the same reset as OnPageOpened, but without fetching the component again or
        /// subscribing.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            DisplayedResearch = null; // Show the list of research trees
            RefreshContents();
            var researchTree = m_data.First() as MyResearchTreeDefinition;
            if (m_treeDetailPage != null && researchTree != null)
            {
                m_treeDetailPage.SetDisplayedResearch(researchTree);
                Book.SetRightPage(m_treeDetailPage);
                Table.SelectedRowIndex = 0;
            }
        }

        public override IReadOnlyList<MyBookmark> GetBookmarks()
        {
            // Resets the set to the index bookmark each time, so the book always shows it. It is
            // not the default: selecting it would replace the tree page that OnPageOpened shows
            // with the node page.
            DefaultBookmark = null;
            m_bookmarks.Clear();
            m_bookmarks.Add(m_indexBookmark);
            return m_bookmarks;
        }

        /// <summary>
        /// Handles the tree page's button. It switches the table to the tree's nodes and then shows
        /// the tree's first root node on the node page.
        /// </summary>
        private void m_treeDetailPage_OnShowTreeClicked(MyResearchTreeDefinition shownTree)
        {
            DisplayedResearch = shownTree;
            RefreshContents();
            MyResearchNodeDefinition root = DisplayedResearch.RootNodes.First();
            if (root != null && m_nodeDetailPage != null)
            {
                m_nodeDetailPage.SetDisplayedResearch(root);
                Book.SetRightPage(m_nodeDetailPage);
            }
        }

        /// <summary>
        /// Only the index bookmark is handled. It returns the table to the tree list without
        /// changing the right page.
        /// </summary>
        private void bookmark_OnBookmarkClicked(MyBookmark bookmark)
        {
            // Indicates showing the index page

            if (bookmark == m_indexBookmark)
            {
                DisplayedResearch = null;
                RefreshContents();
                return;
            }
        }

        /// <summary>
        /// Example: a tree whose nodes are A (available, research not unlocked), B (not available)
        /// and C (available, no research id) gives the rows Available header, A, Unavailable
        /// header, B, Completed header, C. Empty groups add no header, and nodes within a group
        /// keep the order from GetResearchNodes.
        /// </summary>
        protected override void RefreshContents()
        {
            // Get the research trees or the nodes of the displayed tree
            m_data.Clear();
            if (DisplayedResearch == null)
            {
                SetTitle(MyTexts.GetString(MyMedievalTexts.ResearchScreen_Title));
                var treeData = MyDefinitionManager.GetOfType<MyResearchTreeDefinition>();
                m_data.AddRange(treeData);
            }
            else
            {
                SetTitle(DisplayedResearch.DisplayNameText);
                var list = DisplayedResearch.GetResearchNodes();

                var availableList = new List<MyVisualDefinitionBase>();
                var hiddenList = new List<MyVisualDefinitionBase>();
                var completedList = new List<MyVisualDefinitionBase>();
                foreach (var quest in list)
                {
                    // Availability is tested first, so an unavailable node goes under the
                    // unavailable header even if its research is already unlocked.
                    if (!quest.IsAvailable(m_researchComponent))
                    {
                        hiddenList.Add(quest);
                        continue;
                    }

                    // An available node with no research id has nothing to unlock, so it is filed
                    // as completed.
                    if (!quest.Research.HasValue)
                    {
                        completedList.Add(quest);
                        continue;
                    }

                    if (m_researchComponent.IsUnlocked(quest.Research.Value))
                    {
                        // Available and completed quests should go here
                        completedList.Add(quest);
                    }
                    else
                    {
                        // Available and not-yet completed go here
                        availableList.Add(quest);
                    }
                }

                // Add the available and future quests to the list
                if (availableList.Count > 0)
                {
                    m_data.Add(m_available);
                    m_data.AddRange(availableList);
                }
                if (hiddenList.Count > 0)
                {
                    m_data.Add(m_unavailable);
                    m_data.AddRange(hiddenList);
                }
                if (completedList.Count > 0)
                {
                    m_data.Add(m_completed);
                    m_data.AddRange(completedList);
                }
            }

            // Called after m_data is complete, so the base refresh sees the new list.
            base.RefreshContents();
        }

        /// <summary>
        /// Starting a quest can change a node's row color, so the table is rebuilt, but only for
        /// quests on the local character.
        /// </summary>
        private void MyQuestEntityComponent_OnQuestStarted(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId)
        {
            if (questComponent.Entity != MySession.Static.LocalCharacter)
                return;

            RefreshContents();
        }

        /// <summary>
        /// Only unlocks for the local identity rebuild the table, since the unlock checks use the
        /// local character's component.
        /// </summary>
        private void MySessionComponentResearch_OnResearchUnlocked(long identityId, string researchName, int researchesUnlocked)
        {
            if (identityId != MySession.Static.LocalIdentityId)
                return;
            RefreshContents();
        }

        protected override int GetNumberOfRows()
        {
            return m_data.Count;
        }

        /// <summary>
        /// Builds one row, using the entry's first icon at 80x80 px when there is one. The color is
        /// chosen in this order: finished research, then active quest, then unavailable (dimmed),
        /// else the default. Trees and headers keep the default. The row's UserData is the
        /// definition itself, which the selection handlers test by type.
        /// </summary>
        protected override MyGuiControlTable.Row GetRowAtIndex(int index)
        {
            MyVisualDefinitionBase questData = m_data[index];

            MyGuiHighlightTexture? icon = null;
            if (questData.Icons != null && questData.Icons.Length > 0)
            {
                MyGuiHighlightTexture temp = new MyGuiHighlightTexture
                {
                    Normal = questData.Icons[0],
                    Highlight = questData.Icons[0],
                    SizePx = new Vector2(80f, 80f)
                };

                icon = temp;
            }

            Color color = "3C2000".HexToColor();
            if (questData is MyResearchNodeDefinition questDefinition)
            {
                bool isFinished = false;
                // A node counts as finished only when it has a research id and that research is
                // unlocked. With no id, the later checks decide its color.
                if (questDefinition.Research.HasValue)
                    isFinished = m_researchComponent.IsUnlocked(questDefinition.Research.Value);
                var questComponent = MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>();
                bool isActive = questComponent != null && questDefinition.Quest.HasValue && questComponent.IsQuestActive(questDefinition.Quest.Value.SubtypeId);

                if (isFinished)
                {
                    color = "006400".HexToColor();
                }
                else if (isActive)
                {
                    color = "#1E407C".HexToColor();
                }
                else if (!questDefinition.IsAvailable(m_researchComponent))
                {
                    // Keeps the default color but lowers alpha to 130 of 255 to dim nodes that are
                    // not available.
                    color.A = 130;
                }
            }

            MyGuiControlTable.Row row = new MyGuiControlTable.Row(questData as object);
            MyGuiControlTable.Cell cell = new MyGuiControlTable.Cell(questData.DisplayNameText, CreateTooltip(questData), color, icon);
            // Every row without an icon is styled as a title, not just the section headers but
            // also any tree or node with no icons. Such rows can't be highlighted and use the
            // group-title font when the skin defines it.
            if (!icon.HasValue)
            {
                // Headers should not be highlightable
                row.IsHighlightable = false;
                MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("ResearchGroupTitle"), out cell.FontStyleNormal);
            }

            row.AddCell(cell);

            return row;
        }

        /// <summary>
        /// Builds the tooltip: the title, then the description if it isn't empty, then a blank line
        /// and an action hint for trees or nodes. Header entries are neither type, so they get no
        /// hint. Returns null only for a null definition.
        /// </summary>
        private MyTooltip CreateTooltip(MyVisualDefinitionBase definition)
        {
            if (definition == null)
                return null;

            MyTooltip myTooltip = new MyTooltip();
            myTooltip.AddTitle(definition.DisplayNameText);
            if (!string.IsNullOrEmpty(definition.DescriptionText))
            {
                myTooltip.AddLine(definition.DescriptionText);
            }

            // Add help prompt
            if (definition is MyResearchTreeDefinition)
            {
                // Research tree
                myTooltip.AddLine("");
                myTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ResearchScreen_Index_TreeActions_Tooltip));
            }
            else if (definition is MyResearchNodeDefinition)
            {
                myTooltip.AddLine("");
                myTooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ResearchScreen_Index_NodeActions_Tooltip));
            }

            // When the non-public GUI flag is on, shows the definition id in a small yellow debug
            // font. Entries with an invalid type id are skipped.
            if (MyFakes.ENABLE_NON_PUBLIC_GUI_ELEMENTS && definition.Id.TypeId != MyObjectBuilderType.Invalid)
            {
                myTooltip.AddLine("");
                myTooltip.AddLine(string.Format("[Id: {0}]", definition.Id.ToString()), 0.8f, MyGuiConstants.DEBUG_FONT_ID, Color.Yellow);
            }

            return myTooltip;
        }

        /// <summary>
        /// A secondary click while a tree's nodes are listed goes back to the tree list and shows
        /// that tree on the tree page. Any other selection updates the right page to match the
        /// selected row.
        /// </summary>
        protected override void OnTableItemSelected(MyGuiControlTable table, MyGuiControlTable.EventArgs args)
        {
            base.OnTableItemSelected(table, args);

            // If a tree row is selected and we took a secondary click action, then navigate to the tree
            if ((DisplayedResearch != null) && (args.Action == MyGuiConstants.ACTION_SECONDARY_CLICK))
            {
                MyGuiAudio.PlaySound(MyGuiSounds.HudPause);
                if (m_treeDetailPage != null)
                {
                    m_treeDetailPage.SetDisplayedResearch(DisplayedResearch);
                    Book.SetRightPage(m_treeDetailPage);
                }
                // Cleared only after the tree page has received the tree. Doing this first would
                // pass null to SetDisplayedResearch.
                DisplayedResearch = null;
                RefreshContents();
                return;
            }

            // A tree definition was selected, so show the tree detail page
            MyGuiControlTable.Row selectedRow = table.GetRow(args.RowIndex);
            if (selectedRow == null)
                return;

            // Header rows match neither type test below, so selecting one leaves the right page as
            // it was.
            if (selectedRow.UserData is MyResearchTreeDefinition treeDef)
            {
                // Selected a tree
                if (m_treeDetailPage != null)
                {
                    m_treeDetailPage.SetDisplayedResearch(treeDef);
                    Book.SetRightPage(m_treeDetailPage);
                }
            }

            if (selectedRow.UserData is MyResearchNodeDefinition nodeDef)
            {
                if (m_nodeDetailPage != null)
                {
                    m_nodeDetailPage.SetDisplayedResearch(nodeDef);
                    Book.SetRightPage(m_nodeDetailPage);
                }
            }
        }

        /// <summary>
        /// Double-clicking a tree opens it the same way the tree page's button does.
        /// Double-clicking a node starts its quest, unless the node is unavailable and the local
        /// identity is not in admin mode.
        /// </summary>
        protected override void OnTableItemDoubleClicked(MyGuiControlTable table, MyGuiControlTable.EventArgs args)
        {
            base.OnTableItemDoubleClicked(table, args);

            MyGuiControlTable.Row row = table.GetRow(args.RowIndex);
            if (row == null)
                return;

            // Research tree was double-clicked, so navigate to it in the tree view
            if (row.UserData is MyResearchTreeDefinition tree)
            {
                DisplayedResearch = tree;
                RefreshContents();
                MyResearchNodeDefinition root = DisplayedResearch.RootNodes.First();
                if (root != null && m_nodeDetailPage != null)
                {
                    m_nodeDetailPage.SetDisplayedResearch(root);
                    Book.SetRightPage(m_nodeDetailPage);
                }
                return;
            }

            // Research node was double-clicked, so start it
            if (row.UserData is MyResearchNodeDefinition node)
            {
                // Admin mode lets an unavailable node be started anyway.
                if (!(node.IsAvailable(m_researchComponent) || MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId)))
                    return;

                // The node is set on the node page before StartQuest is called. The right page
                // itself is not switched here.
                m_nodeDetailPage.SetDisplayedResearch(node);
                m_nodeDetailPage.StartQuest(openLog: true);
            }
        }
    }
}
