/*
 * Session component that, on load, builds an in-memory index of searchable definitions: blocks,
 * block groups, items, block variants, voxel hands, area markers, prefab throwers and animations.
 * It also builds item-usage and recipe lookup maps and registers search conditions keyed by a
 * prefix character. Search picks a condition from the first character of the query, or falls back
 * to a default, then yields the indexed definitions it accepts, followed by matching players in
 * creative or admin mode. The static Instance exists only between LoadData and UnloadData, and
 * conditions such as MySplitStringSearch call back into it for block groups. Definition sets
 * compare by id, so two definition objects with the same id are stored once.
 */
using Medieval.Definitions;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Block;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage.Collections;
using VRage.Definitions.Block;
using VRage.Definitions.Grid;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using Medieval.Definitions.Crafting;
using Sandbox.Definitions;
using VRage.Game.Definitions;
using VRage;
using VRage.Game.Definitions.Animation;

namespace Medieval.GameSystems.Search
{
    /// <summary>
    /// With NoUpdate the component gets no per-frame work; everything happens in LoadData and
    /// UnloadData.
    /// </summary>
    [MySessionComponentDescriptor(MyUpdateOrder.NoUpdate)]
    public class MySearchSystem : MySessionComponentBase
    {
        /// <summary>
        /// Null before the first load and after unload; callers that reach for Instance during a
        /// search depend on a loaded session.
        /// </summary>
        private static MySearchSystem m_instance = null;
        public static MySearchSystem Instance => m_instance;

        /// <summary>
        /// Exposes the prefix map read-only; changes go through RegisterSearchCondition and
        /// UnregisterSearchCondition.
        /// </summary>
        public DictionaryReader<char, IMySearchCondition> SearchConditions => m_searchConditions;

        /// <summary>
        /// Replaced with a new set on every LoadData, so it is null until the first load.
        /// </summary>
        public HashSet<MySearchCategoryDefinition> Categories { get; private set; }

        /// <summary>
        /// Comparer matches definitions by id, so unioning the same definition from two sources
        /// adds it once.
        /// </summary>
        private readonly HashSet<MyBlockDefinition> m_cubeBlocks = new HashSet<MyBlockDefinition>(Comparer);
        private readonly HashSet<MyBlockGroupDefinition> m_blockGroups = new HashSet<MyBlockGroupDefinition>(Comparer);
        /// <summary>
        /// Maps a block id to every group that lists it. It is cleared in LoadData and
        /// UnloadData, so it only holds the current session's groups.
        /// </summary>
        private Dictionary<MyDefinitionId, HashSet<MyBlockGroupDefinition>> m_blockToGroupMapping = new Dictionary<MyDefinitionId, HashSet<MyBlockGroupDefinition>>(MyDefinitionId.Comparer);
        /// <summary>
        /// Holds small-grid block items added by LoadBlocks as well as ordinary items; only the
        /// items that are not block items reach the search index.
        /// </summary>
        private readonly HashSet<MyInventoryItemDefinition> m_items = new HashSet<MyInventoryItemDefinition>(Comparer);
        private readonly HashSet<MyVisualDefinitionBase> m_searchableDefinitions = new HashSet<MyVisualDefinitionBase>(Comparer);
        /// <summary>
        /// Maps an item or tag definition to the ids of blocks built from it and of recipe results
        /// made from it. The same instance is handed to the '!' condition.
        /// </summary>
        private readonly MyHashSetDictionary<MyVisualDefinitionBase, MyDefinitionId> m_itemUsage = new MyHashSetDictionary<MyVisualDefinitionBase, MyDefinitionId>(null, MyDefinitionId.Comparer);
        /// <summary>
        /// Maps a result id to every recipe that produces it; read by GetRecipesCreatingItem.
        /// </summary>
        private readonly MyHashSetDictionary<MyDefinitionId, MyCraftingRecipeDefinition> m_itemCreatedBy = new MyHashSetDictionary<MyDefinitionId, MyCraftingRecipeDefinition>(MyDefinitionId.Comparer);
        private readonly Dictionary<char, IMySearchCondition> m_searchConditions = new Dictionary<char, IMySearchCondition>();


        public override void LoadData()
        {
            base.LoadData();
            m_instance = this;

            // Every collection is emptied before rebuilding, so reloading a session keeps no
            // entries from the previous one.
            m_cubeBlocks.Clear();
            m_blockGroups.Clear();
            m_blockToGroupMapping.Clear();
            m_items.Clear();
            m_itemUsage.Clear();
            m_itemCreatedBy.Clear();
            m_searchConditions.Clear();
            m_searchableDefinitions.Clear();

            Categories = new HashSet<MySearchCategoryDefinition>(MyDefinitionManager.GetOfType<MySearchCategoryDefinition>());

            // The order matters: LoadBlocks puts block items into m_items before LoadItems adds
            // the rest and filters them, and LoadCrafting adds recipe usage on top of the block
            // usage built by LoadBlocks.
            LoadBlocks();
            LoadBlockGroups();
            LoadItems();
            LoadBlockVariants();
            LoadVoxelHands();
            LoadAreaMarkers();
            LoadPrefabThrowers();

            LoadAnimations();
            LoadCrafting();

            // Each prefix character selects one condition, and the character is stripped before
            // Init; for example "$wood" calls MyCategorySearch.Init("wood").
            RegisterSearchCondition('~', new MyObjectBuilderTypeSearch());
            RegisterSearchCondition('=', new MyBlockSearch());
            RegisterSearchCondition('$', new MyCategorySearch());
            RegisterSearchCondition('#', new MyTagSearch());
            RegisterSearchCondition('@', new MyModSearch());
            RegisterSearchCondition('%', new MySingleStringSearch());
            RegisterSearchCondition('!', new MyUsageSearch(m_itemUsage));
        }

        protected override void UnloadData()
        {
            base.UnloadData();

            m_cubeBlocks.Clear();
            m_blockGroups.Clear();
            m_blockToGroupMapping.Clear();
            m_items.Clear();
            m_itemUsage.Clear();
            m_itemCreatedBy.Clear();
            m_searchConditions.Clear();
            m_searchableDefinitions.Clear();

            m_instance = null;
        }

        /// <summary>
        /// The index of a search condition is not forced to be a symbol. For example players use ~ as a prefix for object builder type searches.
        /// </summary>
        public void RegisterSearchCondition(char index, IMySearchCondition condition)
        {
            // A null condition is ignored, leaving any condition already on that character in
            // place.
            if (condition == null)
            {
                return;
            }

            // The indexer overwrites whatever condition was registered on the same character.
            m_searchConditions[index] = condition;
        }

        /// <summary>
        /// The index of a search condition is not forced to be a symbol. For example players use ~ as a prefix for object builder type searches.
        /// </summary>
        public void UnregisterSearchCondition(char index)
        {
            m_searchConditions.Remove(index);
        }

        /// <summary>
        /// Unregisters the condition from every key it is registered on.
        /// </summary>
        public void UnregisterSearchCondition(IMySearchCondition condition)
        {
            if (condition == null)
            {
                return;
            }

            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            var indicesToRemove = new List<char>();

            foreach (var pair in m_searchConditions)
            {
                // Compares references, so only this exact instance is removed, even if other
                // registered conditions are equal in value.
                if (pair.Value == condition)
                {
                    indicesToRemove.Add(pair.Key);
                }
            }

            foreach (var index in indicesToRemove)
            {
                m_searchConditions.Remove(index);
            }
        }

        /// <summary>
        /// A lazy iterator: the condition is chosen and initialised only when enumeration starts,
        /// and again on each new enumeration. A null or empty search yields every indexed
        /// definition.
        /// </summary>
        public IEnumerable<MyVisualDefinitionBase> Search(string search = null)
        {
            IMySearchCondition condition = GetMatchingSearchCondition(search);
            
            foreach (var element in m_searchableDefinitions)
            {
                if (condition.Match(element))
                {
                    yield return element;
                }
            }

            // Players are added only after all definitions, and only in creative mode or when the
            // local identity has admin mode enabled.
            if (MySession.Static.CreativeMode || MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId))
            {
                foreach (var player in MyPlayers.Static.GetAllPlayers())
                {
                    // Players are matched by a lowercase substring of the raw query, prefix
                    // character included, so "$ab" is compared as "$ab" and not "ab".
                    if (string.IsNullOrEmpty(search)
                        || (player.Value.Identity != null && player.Value.Identity.DisplayName.ToLower().Contains(search.ToLower())))
                    {
                        if (player.Value.Identity != null)
                        {
                            yield return new MyPlayerDefinition(player.Key.SteamId, player.Value.Identity.Id, player.Value.Identity.DisplayName);
                        }
                        else
                        {
                            // A player with no identity only gets here when the search is empty,
                            // because a non-empty search requires an identity; the Steam id then
                            // serves as the display name.
                            yield return new MyPlayerDefinition(player.Key.SteamId, null, player.Key.SteamId.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the block groups a given block is a part of.
        /// </summary>
        /// <param name="block">the block in question.</param>
        public IReadOnlyCollection<MyBlockGroupDefinition> GetBlockGroups(MyBlockDefinition block)
        {
            HashSet<MyBlockGroupDefinition> groups = null;

            // Returns null, not an empty collection, when the block belongs to no group, so
            // callers must check for null; the block itself must not be null.
            if (!m_blockToGroupMapping.TryGetValue(block.Id, out groups))
            {
                return null;
            }

            return groups;
        }
        
        public IReadOnlyCollection<MyCraftingRecipeDefinition> GetRecipesCreatingItem(MyDefinitionId itemDefinitionId)
        {
            HashSet<MyCraftingRecipeDefinition> recipes;

            // Returns null when no indexed recipe produces the id.
            if (m_itemCreatedBy.TryGet(itemDefinitionId, out recipes))
            {
                return recipes;
            }

            return null;
        }

        private IMySearchCondition GetMatchingSearchCondition(string search = null)
        {
            IMySearchCondition searchCondition;
            // An empty query bypasses the registered conditions and uses MyEmptySearch.
            if (string.IsNullOrEmpty(search))
            {
                searchCondition = new MyEmptySearch();
                searchCondition.Init(search);
                return searchCondition;
            }
            
            // Only the first character is inspected. A lone "~" gives the registered condition an
            // empty string, because Substring(1) on a one-character string is empty.
            char index = search[0];

            if (m_searchConditions.TryGetValue(index, out searchCondition))
            {
                searchCondition.Init(search.Substring(1));
            }
            else
            {
                // With no matching prefix, the whole query, first character included, goes to
                // MySplitStringSearch.
                searchCondition = new MySplitStringSearch();
                searchCondition.Init(search);
            }

            return searchCondition;
        }

        private void LoadBlocks()
        {
            // Every block in the small-grid family gets an inventory block item in m_items,
            // whether or not ShouldShowBlock would accept the block.
            foreach (var element in MyDefinitionManager.GetOfType<MyBlockDefinition>())
            {
                var family = MyDefinitionManager.Get<MyGridFamilyDefinition>(element.GridDataDefinitionId);
                if (family != null && family.SizeTag == MyGridFamilyDefinition.SmallGridTag)
                {
                    m_items.Add(MyInventoryBlockItem.GetOrCreateDefinition(element.Id));
                }
            }

            // Only enabled and visible blocks are indexed, and they must also be public unless
            // this is a debug build.
            var cubeBlocks = MyDefinitionManager.GetOfType<MyBlockDefinition>().Where(ShouldShowBlock);
            m_cubeBlocks.UnionWith(cubeBlocks);
            m_searchableDefinitions.UnionWith(m_cubeBlocks);

            //calc uses
            foreach (var block in m_cubeBlocks)
            {
                var buildableBlock = block as MyBuildableBlockDefinition;

                // Blocks that are not buildable, or that list no components, add nothing to the
                // usage map.
                if (buildableBlock?.Components == null)
                {
                    continue;
                }

                foreach (var component in buildableBlock.Components)
                {
                    // A component id may resolve to an item or to a tag definition, and unresolved
                    // ids are skipped. For example, block B built from component X adds B's id to
                    // the usage set of X.
                    var itemDefinition = MyInventoryItemDefinition.GetItemOrTagDefinition(component.Id);

                    if (itemDefinition != null)
                    {
                        m_itemUsage.Add(itemDefinition, block.Id);
                    }
                }
            }
        }

        private void LoadBlockGroups()
        {
            // Groups must be enabled and public, or merely enabled in debug builds.
            var blockGroups = MyDefinitionManager.GetOfType<MyBlockGroupDefinition>().Where(ShouldShowNonPublic);
            m_blockGroups.UnionWith(blockGroups);
            m_searchableDefinitions.UnionWith(m_blockGroups);
            foreach(var blockGroup in m_blockGroups)
            {
                foreach(var blockId in blockGroup.Blocks)
                {
                    HashSet<MyBlockGroupDefinition> groups = null;
                    // Builds the reverse map from blocks to groups. If group G lists blocks A and
                    // B, and group H lists A, the result is A→{G,H} and B→{G}. Block ids are not
                    // checked against m_cubeBlocks.
                    if(!m_blockToGroupMapping.TryGetValue(blockId, out groups))
                    {
                        groups = new HashSet<MyBlockGroupDefinition>(Comparer);
                    }
                    groups.Add(blockGroup);
                    m_blockToGroupMapping[blockId] = groups;
                }
            }
        }

        private void LoadBlockVariants()
        {
            // Unlike blocks, variants are not required to be Visible.
            m_searchableDefinitions.UnionWith(MyDefinitionManager.GetOfType<MyBlockVariantsDefinition>().Where(ShouldShowBlockVariants));
        }

        private void LoadItems()
        {
            // Items must be enabled, public (unless debug), and GuiVisible; they join the block
            // items that LoadBlocks already placed in m_items.
            m_items.UnionWith(MyDefinitionManager.GetOfType<MyInventoryItemDefinition>().Where(ShouldShowNonPublic).Where(ShouldShowGuiVisible));
            // Block items are kept out of the search index, so blocks appear through their block
            // definitions instead.
            m_searchableDefinitions.UnionWith(m_items.Where(e => !(e is MyBlockItemDefinition)));
        }

        private void LoadVoxelHands()
        {
            m_searchableDefinitions.UnionWith(MyDefinitionManager.GetOfType<MyVoxelHandDefinition>().Where(ShouldShowNonPublic));
        }

        private void LoadAnimations()
        {
            // Animations use ShouldShow, which requires Public even in debug builds.
            m_searchableDefinitions.UnionWith(MyDefinitionManager.GetOfType<MyAnimationDefinition>().Where(ShouldShow));
        }

        private void LoadAreaMarkers()
        {
            m_searchableDefinitions.UnionWith(MyDefinitionManager.GetOfType<MyAreaMarkerDefinition>().Where(ShouldShowNonPublic));
        }

        private void LoadPrefabThrowers()
        {
            m_searchableDefinitions.UnionWith(MyDefinitionManager.GetOfType<MyPrefabThrowerDefinition>().Where(ShouldShowNonPublic));
        }

        private void LoadBots()
        {
            m_searchableDefinitions.UnionWith(MyDefinitionManager.GetOfType<MyBotDefinition>().Where(ShouldShowNonPublic));
        }

        private void LoadCrafting()
        {
            var recipes = MyDefinitionManager.GetOfType<MyCraftingRecipeDefinition>().Where(ShouldShowNonPublic);

            foreach (var recipe in recipes)
            {
                // A recipe with no prerequisites or no results is skipped completely, appearing in
                // neither the usage map nor the created-by map.
                if (recipe.Prerequisites == null || recipe.Prerequisites.Count == 0 ||
                    recipe.Results == null || recipe.Results.Count == 0)
                {
                    continue;
                }

                // Every prerequisite is linked to all results. A recipe with inputs X and Y and
                // outputs P and Q gives X→{P,Q} and Y→{P,Q}, plus P→recipe and Q→recipe.
                var results = new List<MyDefinitionId>();

                foreach (var itemSpec in recipe.Results)
                {
                    results.Add(itemSpec.Id);
                }

                foreach (var itemSpec in recipe.Prerequisites)
                {
                    var itemDefinition = MyInventoryItemDefinition.GetItemOrTagDefinition(itemSpec.Id);

                    if (itemDefinition != null)
                    {
                        m_itemUsage.Add(itemDefinition, results);
                    }
                }

                foreach (var itemSpec in recipe.Results)
                {
                    m_itemCreatedBy.Add(itemSpec.Id, recipe);
                }
            }
        }

        private bool ShouldShow(MyVisualDefinitionBase definition)
        {
            return definition != null
                   && definition.Enabled
                   && definition.Public;
        }

        /// <summary>
        /// Requires Enabled; Public is waived in debug builds.
        /// </summary>
        private bool ShouldShowNonPublic(MyVisualDefinitionBase definition)
        {
            return definition != null
                   && definition.Enabled
                   && (definition.Public || MyCompilationSymbols.IsDebugBuild);
        }

        private bool ShouldShowGuiVisible(MyInventoryItemDefinition definition)
        {
            return definition != null
                   && definition.GuiVisible;
        }

        /// <summary>
        /// Visible is required in every build, while Public is waived in debug builds.
        /// </summary>
        private bool ShouldShowBlock(MyBlockDefinition definition)
        {
            if (definition == null || !definition.Enabled || !definition.Visible)
            {
                return false;
            }

            return MyCompilationSymbols.IsDebugBuild || definition.Public;
        }

        private bool ShouldShowBlockVariants(MyBlockVariantsDefinition definition)
        {
            if (definition == null || !definition.Enabled)
            {
                return false;
            }

            return MyCompilationSymbols.IsDebugBuild || definition.Public;
        }

        /// <summary>
        /// Equality ignores everything but the definition id, and two nulls count as equal.
        /// </summary>
        private class DefinitionComparer : IEqualityComparer<MyVisualDefinitionBase>
        {
            public bool Equals(MyVisualDefinitionBase x, MyVisualDefinitionBase y)
            {
                if (x == null && y == null)
                {
                    return true;
                }

                if (x == null || y == null)
                {
                    return false;
                }

                return MyDefinitionId.Comparer.Equals(x.Id, y.Id);
            }

            public int GetHashCode(MyVisualDefinitionBase obj)
            {
                return obj.Id.GetHashCode();
            }
        }

        private static readonly DefinitionComparer Comparer = new DefinitionComparer();
    }
}
