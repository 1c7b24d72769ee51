/*
 * Gathers blueprints for a list screen and places the one the user picks. PerformQuery clears the
 * cached list, adds matching official and local blueprints from MyBlueprintManager, and, if the
 * workshop source is requested, starts a workshop query. Each result page adds new matching items,
 * re-sorts, and reports InProgress to the queued callbacks. Completion reports OK and clears them.
 * Placement loads blueprint data on demand. With no operated entity it hands the scene straight to
 * MyGridPlacer. With one it converts the scene for that entity, and other members read or drive
 * the entity's MyBlueprintControlBlockComponent.
 */
using Medieval.Entities.Components.Blocks;
using Medieval.GameSystems;
using Medieval.GameSystems.Building;
using Medieval.ObjectBuilders.Components.Grid;
using Sandbox.Definitions;
using Sandbox.Game.Entities;
using Sandbox.Game.GUI;
using Sandbox.Game.SessionComponents.Clipboard;
using Sandbox.Game.World;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.GameServices;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRage.Serialization;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Blueprints
{
    public class MyBlueprintScreenController
    {
        /// <summary>
        /// Default covers all sources but limits workshop results to subscribed items. A null Tags
        /// array turns tag filtering off, while an empty array rejects every blueprint.
        /// </summary>
        public struct Filter
        {
            public static readonly Filter Default = new Filter 
            { 
                Source = BlueprintSource.All, 
                ItemState = BlueprintState.Subscribed, 
            };

            public string SearchText;
            public BlueprintSource Source;
            public string[] Tags;
            public BlueprintState ItemState;
        }

        /// <summary>
        /// Marked as flags so sources can be combined; PerformQuery tests each one with HasFlag.
        /// </summary>
        [Flags]
        public enum BlueprintSource
        {
            None = 0,
            WorkshopBlueprints = 1 << 0,
            LocalBlueprints = 1 << 1,
            OfficialBlueprints = 1 << 2,

            All = WorkshopBlueprints | LocalBlueprints | OfficialBlueprints
        }

        /// <summary>
        /// Subscribed, Favorites and Published limit the workshop query to the current user's list
        /// of that kind. All and None leave the query's UserId and ListType at their defaults.
        /// </summary>
        public enum BlueprintState
        {
            None,
            All,
            Subscribed,
            Favorites,
            Published,
        }

        public enum SortingStyle
        {
            NameAsc,
            NameDesc,
            AuthorAsc,
            AuthorDesc,
            DateAsc,
            DateDesc,
            RankingAsc,
            RankingDesc
        }

        /// <summary>
        /// When null, ActivatePlacer uses free placement, and the control-block properties return
        /// null, false or do nothing.
        /// </summary>
        private readonly MyEntity m_operatedEntity;

        private MyWorkshopQuery m_activeQuery;
        private Filter m_currentFilter = Filter.Default;
        /// <summary>
        /// Workshop items already handled in the current query, so an item met again on a later
        /// page is skipped. PerformQuery clears it.
        /// </summary>
        private HashSet<MyWorkshopItem> m_workshopItemCache = new HashSet<MyWorkshopItem>();
        /// <summary>
        /// Backing list for NumberOfBlueprints and GetBlueprintDetails, replaced on every
        /// PerformQuery and grown as workshop pages arrive.
        /// </summary>
        private List<MyBlueprintDetailController> m_cachedBlueprints = new List<MyBlueprintDetailController>();
        private SortingStyle m_sortingStyle;

        public int NumberOfBlueprints => m_cachedBlueprints.Count;

        /// <summary>
        /// Out-of-range indexes return null instead of throwing, so callers must check the result.
        /// </summary>
        public MyBlueprintDetailController GetBlueprintDetails(int index)
        {
            if (index < 0 || index >= m_cachedBlueprints.Count)
            {
                return null;
            }
            return m_cachedBlueprints[index];
        }

        public SortingStyle Sorting 
        { 
            get { return m_sortingStyle;}
            set
            {
                // The list is re-sorted only when the style actually changes; setting the same
                // value again leaves the order untouched.
                if(m_sortingStyle != value)
                {
                    m_sortingStyle = value;
                    m_cachedBlueprints.Sort(CompareBlueprints);
                }
            }
        }

        public event Action OnProgressUpdated;

        /// <summary>
        /// Passing no entity selects free placement in ActivatePlacer.
        /// </summary>
        public MyBlueprintScreenController(MyEntity projectorBlock = null)
        {
            m_operatedEntity = projectorBlock;
        }

        /// <summary>
        /// Compares by the chosen key, and every key except name falls back to an ascending title
        /// comparison on a tie. With AuthorAsc, two blueprints by the same author are ordered by
        /// title.
        /// </summary>
        private int CompareBlueprints(MyBlueprintDetailController x, MyBlueprintDetailController y)
        {
            switch(m_sortingStyle)
            {
                case SortingStyle.NameAsc:
                    return x.Title.CompareTo(y.Title);

                case SortingStyle.NameDesc:
                    return y.Title.CompareTo(x.Title);

                case SortingStyle.AuthorAsc:
                    // Fallthrough intentionally, we also sort by title to keep sortings stable.
                    int authorResult = x.Author.CompareTo(y.Author);
                    if(authorResult != 0)
                    {
                        return authorResult;
                    }
                    break;

                case SortingStyle.AuthorDesc:
                    // Fallthrough intentionally, we also sort by title to keep sortings stable.
                    int authorDesc = y.Author.CompareTo(x.Author);
                    if (authorDesc != 0)
                    {
                        return authorDesc;
                    }
                    break;

                // Compares y to x, so DateAsc puts the later LastUpdateTime first, while DateDesc
                // below puts the earlier one first.
                case SortingStyle.DateAsc:
                    int updateResult = y.LastUpdateTime.CompareTo(x.LastUpdateTime);
                    if(updateResult != 0)
                    {
                        return updateResult;
                    }
                    break;

                case SortingStyle.DateDesc:
                    int reverseUpdateResult = x.LastUpdateTime.CompareTo(y.LastUpdateTime);
                    if (reverseUpdateResult != 0)
                    {
                        return reverseUpdateResult;
                    }
                    break;

                // In both ranking styles, a negative ranking always sorts after any non-negative
                // one. With rankings 5, 2 and -1, RankingAsc gives 5, 2, -1 and RankingDesc gives
                // 2, 5, -1.
                case SortingStyle.RankingAsc:
                    if(x.Ranking < 0 && y.Ranking >= 0)
                    {
                        return 1;
                    }
                    else if(y.Ranking < 0 && x.Ranking >= 0)
                    {
                        return -1;
                    }
                    int rankResult = y.Ranking.CompareTo(x.Ranking);
                    if(rankResult != 0)
                    {
                        return rankResult;
                    }
                    break;

                case SortingStyle.RankingDesc:
                    if (x.Ranking < 0 && y.Ranking >= 0)
                    {
                        return 1;
                    }
                    else if (y.Ranking < 0 && x.Ranking >= 0)
                    {
                        return -1;
                    }
                    int reverseRankResult = x.Ranking.CompareTo(y.Ranking);
                    if (reverseRankResult != 0)
                    {
                        return reverseRankResult;
                    }
                    break;
            }

            // Reached by NameAsc/NameDesc never, and by the other styles only on ties.
            return x.Title.CompareTo(y.Title);
        }

        /// <summary>
        /// Workshop items whose metadata reports a MaxGameVersion below this are skipped; for
        /// example, a version of 0.5 compares lower and is dropped.
        /// </summary>
        private static readonly System.Version MinimumSupportedVersion = new System.Version(0, 6);
        /// <summary>
        /// The search text is read from m_currentFilter, which PerformQuery assigns before any
        /// call, so it matches the filter argument. Only the tags come from the argument.
        /// </summary>
        private bool DoesBlueprintMatchFilter(MyBlueprintDetailController blueprint, Filter filter)
        {
            HashSet<string> allowedTags = null;
            if (filter.Tags != null)
            {
                allowedTags = new HashSet<string>(filter.Tags);
            }

            if (!string.IsNullOrWhiteSpace(m_currentFilter.SearchText))
            {
                // A null title makes the lifted comparison false, so such a blueprint passes the
                // search test. Matching is a case-insensitive substring search.
                if(blueprint.Title?.IndexOf(m_currentFilter.SearchText, StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    return false;
                }
            }

            if (allowedTags != null) 
            {
                if (blueprint.Tags == null)
                {
                    return false;
                }

                // A blueprint passes if any one of its tags is allowed. For example, with filter
                // tags {a} and blueprint tags {b, a}, the blueprint passes.
                bool hasAnyTag = false;
                foreach (string tag in blueprint.Tags)
                {
                    hasAnyTag = allowedTags.Contains(tag) | hasAnyTag;
                }

                if (!hasAnyTag)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Call before reading the list; results fill in later through the workshop events, and
        /// callbacks are told OK once everything has arrived.
        /// </summary>
        public void PerformQuery(Filter filter, Action<BlueprintRequestResult> callback)
        {
            // Detaching first keeps late pages from an earlier query out of the freshly cleared
            // list.
            if (m_activeQuery != null)
            {
                m_activeQuery.QueryPageCompleted -= OnQueryPageCompleted;
                m_activeQuery.QueryCompleted -= OnQueryCompleted;
                m_activeQuery = null;
            }

            m_currentFilter = filter;
            // Callbacks queue up with +=. Any that were still waiting on an abandoned query remain
            // in m_callbacks and are invoked by this query's results.
            if (callback != null)
            {
                m_callbacks += callback;
            }
            m_cachedBlueprints.Clear();
            m_workshopItemCache.Clear();

            // Official and local entries are added in source order. They are sorted only when
            // Sorting changes or a workshop page arrives.
            if (m_currentFilter.Source.HasFlag(BlueprintSource.OfficialBlueprints))
            {
                foreach (var official in MyBlueprintManager.Static.OfficialBlueprints)
                {
                    if(DoesBlueprintMatchFilter(official, filter))
                    {
                        m_cachedBlueprints.Add(official);
                    }
                }
            }

            if (m_currentFilter.Source.HasFlag(BlueprintSource.LocalBlueprints))
            {
                foreach (var local in MyBlueprintManager.Static.LocalBlueprints)
                {
                    if (DoesBlueprintMatchFilter(local, filter))
                    {
                        m_cachedBlueprints.Add(local);
                    }
                }
            }

            // Without the workshop source, everything needed is already in the list, so callbacks
            // get OK at once and are cleared.
            if(!m_currentFilter.Source.HasFlag(BlueprintSource.WorkshopBlueprints))
            {
                if(m_callbacks != null)
                {
                    m_callbacks(BlueprintRequestResult.OK);
                }
                m_callbacks = null;
                return;
            }

            m_activeQuery = MyGameService.CreateWorkshopQuery();
            m_activeQuery.RequiredTags = new List<string>();
            m_activeQuery.RequiredTags.Add("blueprint");
            m_activeQuery.ReturnLongDescription = true;

            // Only cache the all-query.
            if (filter.ItemState == BlueprintState.All)
            {
                m_activeQuery.CacheExpirationTime = 300u;
            }
            else
            {
                m_activeQuery.CacheExpirationTime = 0u;
            }

            m_activeQuery.QueryPageCompleted += OnQueryPageCompleted;
            m_activeQuery.QueryCompleted += OnQueryCompleted;

            // All and None fall through without setting a list type or user.
            switch (filter.ItemState)
            {
                case BlueprintState.Subscribed:
                    m_activeQuery.UserId = MyGameService.UserId;
                    m_activeQuery.ListType = WorkshopListType.Subscribed;
                    break;

                case BlueprintState.Favorites:
                    m_activeQuery.UserId = MyGameService.UserId;
                    m_activeQuery.ListType = WorkshopListType.Favorites;
                    break;

                case BlueprintState.Published:
                    m_activeQuery.UserId = MyGameService.UserId;
                    m_activeQuery.ListType = WorkshopListType.Published;
                    break;
            }

            // Results are delivered asynchronously through OnQueryPageCompleted and then
            // OnQueryCompleted.
            m_activeQuery.Run();
        }

        /// <summary>
        /// Detaches the handlers but keeps m_activeQuery and m_callbacks. Queued callbacks are not
        /// invoked until a later query reports.
        /// </summary>
        public void UnhookQuery()
        {
            if(m_activeQuery != null)
            {
                m_activeQuery.QueryPageCompleted -= OnQueryPageCompleted;
                m_activeQuery.QueryCompleted -= OnQueryCompleted;
            }
        }

        /// <summary>
        /// The service result is not examined, so callbacks always receive OK here, and they are
        /// cleared afterwards so each is called once per completion.
        /// </summary>
        private void OnQueryCompleted(MyWorkshopQuery query, MyGameServiceCallResult result)
        {
            m_activeQuery = null;
            if (m_callbacks != null)
            {
                m_callbacks(BlueprintRequestResult.OK);
            }
            m_callbacks = null;
        }


        /// <summary>
        /// A null query returns without notifying callbacks.
        /// </summary>
        private void OnQueryPageCompleted(MyWorkshopQuery query, MyGameServiceCallResult result)
        {
            if (query == null)
            {
                return;
            }

            foreach (var workshopItem in query.Items)
            {
                if (m_workshopItemCache.Contains(workshopItem))
                {
                    continue;
                }

                // Items without metadata or below the minimum version are not added to the cache,
                // so they are checked again if they reappear.
                if (workshopItem.Metadata == null || workshopItem.Metadata.MaxGameVersion < MinimumSupportedVersion)
                {
                    continue;
                }

                var blueprint = new MyBlueprintDetailController(workshopItem);
                if (DoesBlueprintMatchFilter(blueprint, m_currentFilter))
                {
                    m_cachedBlueprints.Add(blueprint);
                }
                // Items are cached even when they fail the filter, so they are never evaluated
                // twice within one query.
                m_workshopItemCache.Add(workshopItem);
            }

            // Sorting after every page keeps indexes stable only between pages; callers should
            // re-read after each InProgress.
            m_cachedBlueprints.Sort(CompareBlueprints);

            if (m_callbacks != null)
            {
                m_callbacks(BlueprintRequestResult.InProgress);
            }
        }

        /// <summary>
        /// Returns true when the data was already loaded and the placer ran at once; ActivatePlacer
        /// may still refuse with a message. Returns false when a load was started and placement
        /// happens when the blueprint reports an update.
        /// </summary>
        public bool PlaceBlueprint(MyBlueprintDetailController blueprint)
        {
            if (blueprint.BlueprintData != null)
            {
                ActivatePlacer(blueprint);
                return true;
            }
            else
            {
                blueprint.OnUpdated += HandleBlueprintUpdatePlacement;
                blueprint.RequestLoad(forceReload: false);
                return false;
            }
        }

        /// <summary>
        /// Unsubscribes first so one load triggers at most one placement attempt. If data is still
        /// missing, the load is treated as failed.
        /// </summary>
        private void HandleBlueprintUpdatePlacement(MyBlueprintDetailController blueprint, BlueprintRequestResult result)
        {
            blueprint.OnUpdated -= HandleBlueprintUpdatePlacement;
            if (blueprint.BlueprintData != null)
            {
                ActivatePlacer(blueprint);
            }
            else
            {
                MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.BlueprintScreenController_FailedLoadMessage), MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError));
            }
        }

        /// <summary>
        /// Free placement needs admin mode or creative mode. With an operated entity, the scene is
        /// converted into blueprint grids tied to that entity's id and the local identity.
        /// </summary>
        private void ActivatePlacer(MyBlueprintDetailController blueprint)
        {
            var session = Sandbox.Game.World.MySession.Static;
            if (m_operatedEntity == null)
            {
                if (session.IsAdminModeEnabled(session.LocalIdentityId) || session.CreativeMode)
                {
                    // The placer gets a copy, as pasting renumbers its scene; the subscene is also put on the clipboard so it can be pasted again.
                    VRage.Session.MySession.Static.Components.Get<MyGridPlacer>().Activate(blueprint.BlueprintData.SubScene.Clone() as VRage.ObjectBuilders.Scene.MyObjectBuilder_Scene);
                    MyClipboardComponent.Static.CopiedScene = blueprint.BlueprintData.SubScene;
                }
                else
                {
                    MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.BlueprintScreenController_PlacePermissionMessage), MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError));
                }
            }
            else
            {
                var gridPlacer = VRage.Session.MySession.Static.Components.Get<MyGridPlacer>();
                var desc = GenerateBlueprintDescriptor(blueprint);

                var blueprintScene = MyBlueprintConverter.ConvertToBlueprintGridsClientSide(blueprint.BlueprintData.SubScene, m_operatedEntity.EntityId, desc, session.LocalIdentityId);

                if(!session.IsAdminModeEnabled(session.LocalIdentityId))
                {
                    // Non-admins are limited by the nearest planet's sector size. For example,
                    // with a sector of 1000, a largest box extent of 850 exceeds 800 and is
                    // refused. With no planet or no areas component, no limit applies.
                    var planet = MyGamePruningStructureSandbox.GetClosestPlanet(m_operatedEntity.GetPosition());
                    var sizes = planet?.Get<MyPlanetAreasComponent>();
                    var aabb = (BoundingBoxD)blueprintScene.BoundingBox;
                    if(sizes != null)
                    {
                        if (aabb.Size.Max() > sizes.ApproximateSectorSize * 0.8)
                        {
                            MyMessageBox.Show(MyMedievalTexts.BlueprintError_GridTooBig, MyMedievalTexts.BlueprintError_Caption, type: MyMessageBoxIcon.Warning);
                            return;
                        }
                    }
                }

                gridPlacer.Activate(blueprintScene);
            }
        }

        /// <summary>
        /// GridSize is "LargeGrid" if any scene entity has that subtype, and "Small" otherwise.
        /// NumberOfBlocks sums the blocks of every entity that has grid data; grids of 120 and 30
        /// blocks give 150.
        /// </summary>
        private static MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintDescriptor GenerateBlueprintDescriptor(MyBlueprintDetailController blueprint)
        {
            string gridSize = "Small";
            foreach (var grid in blueprint.BlueprintData.SubScene.Entities)
            {
                if (grid.SubtypeName == "LargeGrid")
                {
                    gridSize = grid.SubtypeName;
                    break;
                }
            }
            uint blockCount = 0;
            foreach (var grid in blueprint.BlueprintData.SubScene.Entities)
            {
                var component = grid.ComponentContainer.GetComponent<VRage.ObjectBuilders.Components.Entity.Grid.MyObjectBuilder_GridDataComponent>();
                if (component != null)
                {
                    blockCount += (uint)component.Blocks.Count;
                }
            }

            return new MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintDescriptor
            {
                Name = blueprint.Title,
                Description = blueprint.Description,
                Image = blueprint.Thumbnail,
                AuthorId = blueprint.AuthorId,
                Tags = blueprint.Tags,
                WorkshopItemId = blueprint.WorkshopId,
                GridSize = gridSize,
                NumberOfBlocks = blockCount,
            };
        }

        public System.Nullable<MyBlueprintControlBlockComponent.BlueprintProgress> ActiveBlueprint
        {
            get
            {
                // Null when there is no operated entity or it lacks the control-block component;
                // otherwise wraps the component's Progress.
                var control = m_operatedEntity?.Get<MyBlueprintControlBlockComponent>();
                return control != null ? new System.Nullable<MyBlueprintControlBlockComponent.BlueprintProgress>(control.Progress) : null;
            }
        }

        public bool IsActive
        {
            get
            {
                var control = m_operatedEntity?.Get<MyBlueprintControlBlockComponent>();
                return control != null && control.IsValid;
            }
        }

        public bool HasStagedBlocks
        {
            get
            {
                var control = m_operatedEntity?.Get<MyBlueprintControlBlockComponent>();
                // The comparison with true turns a missing entity, component or group into false.
                return control?.Group?.HasStagedBlocks == true;
            }
        }

        public void CancelActiveBlueprint()
        {
            var control = m_operatedEntity?.Get<MyBlueprintControlBlockComponent>();
            control?.Cancel();
        }

        /// <summary>
        /// The cached list changes only when the manager reports that the local delete succeeded.
        /// </summary>
        internal void DeleteBlueprint(MyBlueprintDetailController blueprint)
        {
            if(MyBlueprintManager.Static.DeleteLocalBlueprint(blueprint))
            {
                m_cachedBlueprints.Remove(blueprint);
            }
        }

        internal void AdvanceLayer()
        {
            var control = m_operatedEntity?.Get<MyBlueprintControlBlockComponent>();
            control?.AdvanceLayer();
        }

        /// <summary>
        /// Private multicast delegate that collects PerformQuery callbacks. It is set to null after
        /// the final OK so each callback fires once.
        /// </summary>
        private event Action<BlueprintRequestResult> m_callbacks;
    }
}
