/*
 * Binds each banner material listed in the definition to a banner texture held by the session's
 * banner component, keyed either by the owner id or by the owner's faction id. Init builds one
 * BannerData per entry. OnAddedToScene finds the session banner component and, except on a
 * dedicated server, schedules ProcessBannerTextures, which registers every entry and subscribes to
 * faction events when any entry is a faction banner. Registrations go through a per-id count, so
 * the session component sees one registration for each distinct id. Entries whose banner is not
 * available yet wait on BannerCreated, and UpdateTexture pushes either the banner's texture or
 * "EMPTY" into the render material.
 */
using Medieval.Definitions;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;
using ObjectBuilders.Components;
using Sandbox.Game.Entities;
using Sandbox.Graphics;
using System.Collections.Generic;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.EntityComponents;
using VRage.Game.Models;
using VRage.Library.Utils;
using VRage.Logging;
using VRage.ModAPI;
using VRage.Models;
using VRage.Network;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_EntityBannerComponent))]
    [MyDependency(typeof(MyBlockComponent))]
    [MyDefinitionRequired(typeof(MyEntityBannerComponentDefinition))]
    public abstract class MyEntityBannerComponent : MyEntityComponent
    {
        /// <summary>
        /// Per-material state: m_bannerId is the id this entry is registered under (0 when it is
        /// not registered), and a non-null m_waitingForBanner marks the entry as counted in
        /// m_waitingBannerDataCount.
        /// </summary>
        protected class BannerData
        {
            public string m_material;
            public bool m_isFaction;
            public long m_bannerId;
            /// <summary>
            /// Only HasValue is used to decide whether m_waitingBannerDataCount changes, so this
            /// must be set and cleared solely through WaitForBanner and StopWaitingForBanner.
            /// </summary>
            public long? m_waitingForBanner;
            public bool m_bannerInitialized;

            public MyBannerComponent.Banner m_banner;

            public BannerData(string material, bool isFaction)
            {
                m_material = material;
                m_isFaction = isFaction;
                m_banner = null;
                m_bannerId = 0;
                m_bannerInitialized = false;
                m_waitingForBanner = null;
            }
        }

        /// <summary>
        /// True only when every entry has had a texture applied, and also true when there are no
        /// entries at all.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                bool initialized = true;
                foreach (var bannerData in m_bannerData)
                {
                    initialized &= bannerData.m_bannerInitialized;
                }
                return initialized;
            }
        }

        /// <summary>
        /// Number of this component's entries registered under each banner id; two entries
        /// resolving to id 5 give a count of 2 while the session component holds a single
        /// registration.
        /// </summary>
        private Dictionary<long, int> m_registrationCounts = new Dictionary<long, int>();
		protected List<BannerData> m_bannerData = new List<BannerData>();
        /// <summary>
        /// Number of entries currently waiting; the BannerCreated handler stays attached exactly
        /// while this is above zero.
        /// </summary>
        private int m_waitingBannerDataCount = 0;
        /// <summary>
        /// Set when at least one entry is a faction banner; it decides whether faction events are
        /// subscribed and unsubscribed.
        /// </summary>
        protected bool m_needsFactionUpdates;
        protected MyBannerComponent m_bannerComp;
        /// <summary>
        /// Set only once the session banner component is found, and cleared on scene removal.
        /// </summary>
        protected bool m_dependenciesLoaded;
        protected MyBlockComponent m_blockComponent = null;

        public override string DebugName => GetType().Name;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            m_waitingBannerDataCount = 0;

            var bannerDefinition = (MyEntityBannerComponentDefinition)definition;
            m_needsFactionUpdates = false;
            // A definition with no entries leaves the list empty, so the component applies no
            // textures.
            if(bannerDefinition.Entries != null)
            {
                foreach (var entry in bannerDefinition.Entries)
                {
                    var data = new BannerData(entry.Material, entry.IsFaction);
                    // The flag is ORed, so a single faction entry is enough to turn on faction
                    // tracking.
                    m_needsFactionUpdates |= entry.IsFaction;

                    m_bannerData.Add(data);
                }
            }
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            m_bannerComp = MySession.Static.Components.Get<MyBannerComponent>();
            // Without the session banner component nothing is hooked up, and RegisterInternal
            // would return null for every id anyway.
            if (m_bannerComp == null)
                return;

            m_dependenciesLoaded = true;
            m_blockComponent = Entity.Components.Get<MyBlockComponent>();
            if (m_blockComponent != null)
            {
                // A model change yields new render data, so every entry's texture is pushed again
                // in block_OnModelChanged.
                m_blockComponent.Block.OnModelChanged += block_OnModelChanged;
            }

            // Registration and textures are skipped entirely on a dedicated server, and on other
            // runs they happen in a scheduled callback rather than immediately.
            if (!MySession.Static.IsDedicated)
            {
                AddScheduledCallback(ProcessBannerTextures, 17);
            }
        }
        
        [Update(false)]
        private void ProcessBannerTextures(long deltaFrames)
        {
            // Registers every entry, because the default index of -1 covers the whole list.
            TryRegisterInSessionComponent();

            // Faction handlers are attached here, after registration, and OnRemovedFromScene
            // detaches them under the same flag.
            if (m_needsFactionUpdates)
            {
                MyFactionManager.OnFactionCreated += MyFactionManager_OnFactionCreated;
                MyFaction.OnApplicationProcessed += MyFaction_OnApplicationProcessed;
                MyFaction.OnLeaveFaction += MyFaction_OnLeaveFaction;
            }
        }

        private void block_OnModelChanged(MyBlock.ModelChangedArgs model)
        {
            // Fractured compound models keep their current textures and are not updated.
            if (model.Block.Model as MyFracturedCompoundModel != null)
            {
                return;
            }

            for (int index = 0; index < m_bannerData.Count; index++)
            {
                UpdateTexture(index);
            }
        }

        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();

            m_dependenciesLoaded = false;

            // This must run before m_bannerComp is cleared, because UnregisterInternal and
            // StopWaitingForBanner both call through it.
            UnregisterFromSessionComponent();
            m_bannerComp = null;

            if (m_needsFactionUpdates)
            {
                MyFactionManager.OnFactionCreated -= MyFactionManager_OnFactionCreated;
                MyFaction.OnApplicationProcessed -= MyFaction_OnApplicationProcessed;
                MyFaction.OnLeaveFaction -= MyFaction_OnLeaveFaction;
            }

            if (m_blockComponent != null)
            {
                m_blockComponent.Block.OnModelChanged -= block_OnModelChanged;
            }
        }

        /// <summary>
        /// An id of 0 refreshes every entry; any other id refreshes only the entries currently
        /// registered under it.
        /// </summary>
        public void UpdateBanner(long bannerId = 0)
        {
            for (int index = 0; index < m_bannerData.Count; index++)
            {
                var bannerData = m_bannerData[index];
                if (bannerId == 0 || bannerData.m_bannerId == bannerId)
                {
                    UpdateTexture(index);
                }
            }
        }

        /// <summary>
        /// Blocks take their render object from the grid's render component, other entities from
        /// their own render component. m_bannerInitialized is set only when a texture is actually
        /// applied: "EMPTY" for a null banner, or Texture3D for a banner whose textures are not
        /// dirty. A dirty banner leaves the flag false, so TryRegisterInSessionComponent keeps
        /// waiting for that id.
        /// </summary>
        public virtual void UpdateTexture(int bannerIndex)
        {
            if (Entity == null) return;

            uint renderObjectID;

            if (m_blockComponent != null)
            {
                renderObjectID = m_blockComponent.GridData.Entity.Get<MyRenderComponentGrid>().GetBlockRenderObjectID(m_blockComponent.Block);
            }
            else
            {
                renderObjectID = Entity.Render.GetRenderObjectID();
            }

            if (renderObjectID == uint.MaxValue)
            {
                // Block didn't get recreated in client of dedicated.
                return;
            }

            var data = m_bannerData[bannerIndex];
            if (data.m_banner == null)
            {
                MyRenderProxy.ChangeMaterialTexture(renderObjectID, data.m_material, "EMPTY", MyTextureType.Emissive3D);
                data.m_bannerInitialized = true;
            }
            else if (!data.m_banner.TexturesDirty)
            {
                MyRenderProxy.ChangeMaterialTexture(renderObjectID, data.m_material, data.m_banner.Texture3D, MyTextureType.Emissive3D);
                data.m_bannerInitialized = true;
            }
        }

        /// <summary>
        /// The first registration of an id goes to RegisterBannerEntityComponent, and later ones
        /// only look the banner up. If that first call returns null the count is removed again, so
        /// the next attempt counts as a first registration; for example, registering id 7 twice
        /// gives counts 1 and then 2, and the second call uses TryGetBanner.
        /// </summary>
        private MyBannerComponent.Banner RegisterInternal(long bannerId)
        {
            if (m_bannerComp == null)
                return null;

            int registrationCount = 0;
            m_registrationCounts.TryGetValue(bannerId, out registrationCount);
            registrationCount++;
            m_registrationCounts[bannerId] = registrationCount;

            if (registrationCount == 1)
            {
                var banner = m_bannerComp.RegisterBannerEntityComponent(bannerId, this);
                if (banner == null)
                    m_registrationCounts.Remove(bannerId);
                return banner;
            }
            else
            {
                return m_bannerComp.TryGetBanner(bannerId);
            }
        }

        /// <summary>
        /// Mirrors RegisterInternal: the session component is told only when the count reaches 0.
        /// An id with no stored count drops to -1 and nothing happens.
        /// </summary>
        private void UnregisterInternal(long bannerId)
        {
            int registrationCount = 0;
            m_registrationCounts.TryGetValue(bannerId, out registrationCount);
            registrationCount--;

            if (registrationCount == 0)
            {
                m_bannerComp.UnregisterBannerEntityComponent(bannerId, this);
                m_registrationCounts.Remove(bannerId);
            }
            else if (registrationCount > 0)
            {
                m_registrationCounts[bannerId] = registrationCount;
            }
        }

        /// <summary>
        /// An index of -1 re-registers every entry; any other index re-registers only that entry,
        /// and the unregister runs first so the counts stay balanced.
        /// </summary>
        public void ReregisterBannerComponent(int dataIndex = -1)
        {
            UnregisterFromSessionComponent(dataIndex);
            TryRegisterInSessionComponent(dataIndex);
        }

        /// <summary>
        /// With dataIndex 2 the loop runs only over index 2; with -1 it runs over all entries.
        /// </summary>
        private void TryRegisterInSessionComponent(int dataIndex = -1)
        {
            int startIndex = 0;
            int endIndex = m_bannerData.Count;

            if (dataIndex != -1)
            {
                startIndex = dataIndex;
                endIndex = startIndex + 1;
            }

            for (int index = startIndex; index < endIndex; index++)
            {
                var data = m_bannerData[index];

                // A result of 0 means there is no id to register under, for example a faction
                // entry whose owner belongs to no faction.
                var bannerId = GetBannerId(data.m_isFaction);
                if (bannerId != 0)
                {
                    // If the components dependencies have been loaded, we actually want to try and fetch the banner
                    data.m_banner = RegisterInternal(bannerId);
                    // m_bannerId stays 0 on failure, so a later unregister does not decrement a
                    // count that RegisterInternal has already removed.
                    if (data.m_banner == null)
                    {
                        // Failed to register with any component, wait for its creation
                        WaitForBanner(data, bannerId);
                    }
                    else
                    {
                        // Actually registered in a valid components, remember the banner and update it
                        data.m_bannerId = bannerId;
                        UpdateTexture(index);

                        // The texture is missing if the banner's textures are still dirty, so the
                        // entry keeps waiting for the same id and retries when BannerCreated fires
                        // for it.
                        if(data.m_bannerInitialized)
                        {
                            StopWaitingForBanner(data);
                        }
                        else
                        {
                            WaitForBanner(data, bannerId);
                        }
                    }
                }
                else
                {
                    // Clearing the banner makes UpdateTexture apply "EMPTY" to this material.
                    data.m_banner = null;
                    UpdateTexture(index);

                    // Faction banner, but player is not in faction. Start waiting for him to join one.
                    if(m_bannerComp != null)
                    {
                        m_bannerComp.AddBannerToReregister(this, index);
                    }
                }
            }
        }

        /// <summary>
        /// Returns each affected entry to the unregistered, non-waiting, uninitialized state, so
        /// that a following TryRegisterInSessionComponent starts clean.
        /// </summary>
        private void UnregisterFromSessionComponent(int dataIndex = -1)
        {
            int startIndex = 0;
            int endIndex = m_bannerData.Count;

            if (dataIndex != -1)
            {
                startIndex = dataIndex;
                endIndex = startIndex + 1;
            }

            for (int index = startIndex; index < endIndex; index++)
            {
                var data = m_bannerData[index];
                if (data.m_bannerId != 0)
                {
                    UnregisterInternal(data.m_bannerId);
                }

                StopWaitingForBanner(data);
                data.m_banner = null;
                data.m_bannerId = 0;
                data.m_bannerInitialized = false;
            }
        }

        /// <summary>
        /// The count rises only when an entry goes from not waiting to waiting, and the handler is
        /// attached on the step from 0 to 1. Waiting again on a different id only replaces the
        /// stored id.
        /// </summary>
        private void WaitForBanner(BannerData bannerData, long bannerId)
        {
            if (m_bannerComp == null)
                return;

            if(!bannerData.m_waitingForBanner.HasValue)
            {
                if (m_waitingBannerDataCount == 0)
                {
                    m_bannerComp.BannerCreated += BannerCreated;
                }
                m_waitingBannerDataCount++;
            }
            
            bannerData.m_waitingForBanner = bannerId;
        }

        /// <summary>
        /// Does nothing for an entry that is not waiting, and detaches the handler when the last
        /// waiting entry stops.
        /// </summary>
        private void StopWaitingForBanner(BannerData bannerData)
        {
            if (bannerData.m_waitingForBanner.HasValue)
            {
                bannerData.m_waitingForBanner = null;
                m_waitingBannerDataCount--;

                if (m_waitingBannerDataCount == 0)
                {
                    m_bannerComp.BannerCreated -= BannerCreated;
                }
            }
        }

        /// <summary>
        /// Personal banners use the owner id directly; faction banners use the owner's faction id,
        /// or 0 when the owner has no faction.
        /// </summary>
        private long GetBannerId(bool isFaction)
        {
            long ownerID = GetOwnerId();

            if(!isFaction)
            {
                return ownerID;
            }

            var faction = MyFactionManager.GetPlayerFaction(ownerID);
            if (faction == null)
                return 0;

            return faction.FactionId;
        }

        /// <summary>
        /// Any change of owner re-registers every entry, because both personal and faction ids
        /// depend on the owner.
        /// </summary>
        protected void OwnerChanged(MyEntityOwnershipComponent ownershipComponent, long oldOwner, long newOwner)
        {
            ReregisterBannerComponent();
        }

        /// <summary>
        /// Only entries waiting for exactly this id are re-registered, each one individually by its
        /// index.
        /// </summary>
        private void BannerCreated(long bannerId)
        {
            for (int index = 0; index < m_bannerData.Count; index++)
            {
                var data = m_bannerData[index];
                if (data.m_waitingForBanner.HasValue && data.m_waitingForBanner.Value == bannerId)
                {
                    ReregisterBannerComponent(index);
                }
            }
        }

        // Banners need to be refreshed if faction is created, a player is accepted in a faction, or a member leaves
        // the faction.
        //
        // If an entity was registered with a null banner for a certain faction, that means the owner was not in the
        // faction yet, so this component should be notified if a new faction was created just in case.
        private void RefreshFactionBanner()
        {
            for (int index = 0; index < m_bannerData.Count; index++)
            {
                var bannerData = m_bannerData[index];
                if (bannerData.m_isFaction)
                {
                    ReregisterBannerComponent(index);
                }
            }
        }

        /// <summary>
        /// Reacts only to successful creations of factions that the current owner belongs to.
        /// </summary>
        private void MyFactionManager_OnFactionCreated(MyFactionManager factionManager, long creatingPlayerId, 
            MyFactionManager.FactionCreationResult result, MyFaction createdFaction)
        {
            if (result != MyFactionManager.FactionCreationResult.Ok)
                return;

            var currentPlayerId = GetOwnerId();
            if (createdFaction.IsMember(currentPlayerId))
            {
                RefreshFactionBanner();
            }
        }

        /// <summary>
        /// Reacts only when the accepted applicant is this entity's owner.
        /// </summary>
        private void MyFaction_OnApplicationProcessed(MyFaction appliedFaction, MyFaction.ProcessApplicationResult result, long applicantId)
        {
            var currentPlayerId = GetOwnerId();

            if (currentPlayerId == applicantId && result == MyFaction.ProcessApplicationResult.Accepted)
            {
                RefreshFactionBanner();
            }
        }

        /// <summary>
        /// Reacts only when the member who left successfully is this entity's owner.
        /// </summary>
        private void MyFaction_OnLeaveFaction(MyFaction faction, MyFaction.LeaveFactionResult result, long memberId)
        {
            var currentPlayerId = GetOwnerId();

            if (currentPlayerId == memberId && result == MyFaction.LeaveFactionResult.Ok)
            {
                RefreshFactionBanner();
            }
        }

        /// <summary>
        /// Supplies the player id used for personal banners, for faction lookup, and for matching
        /// faction events.
        /// </summary>
        protected abstract long GetOwnerId();
    }
}
