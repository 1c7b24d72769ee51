/*
 * Keeps, per respawn provider id, either the live provider or a saved snapshot of its locations,
 * so respawn points outlast an unloaded provider. Providers call Register when they appear,
 * Persist to copy their current locations into the snapshot, UnRegister when they go away, and
 * DestroyLocations when their locations should no longer be kept. Only snapshots are written to
 * the save and read back on load, where they serve lookups until the matching provider registers
 * again. Lookups always prefer a live provider over its snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Entities.Components;
using Medieval.ObjectBuilders.Session;
using ObjectBuilders.Components;
using Sandbox.Game.SessionComponents;
using VRage;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Scene;
using VRage.Session;

namespace Medieval.Players
{
    [MySessionComponent(typeof(MyObjectBuilder_MedievalRespawnComponent))]
    public abstract class MyMedievalRespawnComponent : MyRespawnComponent
    {
        /// <summary>
        /// One provider slot: Provider is set while the provider is registered, and
        /// m_cachedLocations is non-null only while a snapshot exists; either or both may be
        /// present.
        /// </summary>
        private class ProviderData
        {
            private Dictionary<ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong>, MyRespawnLocation> m_cachedLocations;

            public IMyRespawnProvider Provider { get; internal set; }

            public ProviderData() { }
            /// <summary>
            /// Builds a slot from saved data with no live provider; locations that report
            /// themselves corrupted are skipped.
            /// </summary>
            public ProviderData(List<MyObjectBuilder_RespawnLocation> cachedLocations)
            {
                m_cachedLocations = new Dictionary<ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong>, MyRespawnLocation>(ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong>.Comparer);

                foreach (var builder in cachedLocations)
                {
                    var location = MyRespawnLocation.Factory.CreateAndDeserialize(builder);
                    if (location.IsCorrupted())
                        continue;
                    m_cachedLocations.Add(location.Id, location);
                }
            }

            /// <summary>
            /// A slot counts as cached as soon as a snapshot dictionary exists, even an empty one.
            /// </summary>
            public bool IsCached => m_cachedLocations != null;

            /// <summary>
            /// The live provider answers when present, so an older snapshot never hides newer
            /// locations.
            /// </summary>
            public bool TryGet(ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong> id, out MyRespawnLocation location)
            {
                if (Provider != null)
                    return id.TryGetObject(Provider, out location);
                return m_cachedLocations.TryGetValue(id, out location);
            }

            public ICollection<MyRespawnLocation> GetLocations()
            {
                if (Provider != null)
                    return Provider.Locations;
                return m_cachedLocations.Values;
            }

            /// <summary>
            /// Replaces the snapshot with the provider's current locations; it needs a registered
            /// Provider, which PersistRespawn checks before calling.
            /// </summary>
            public void UpdateCache()
            {
                if (m_cachedLocations == null)
                    m_cachedLocations = new Dictionary<ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong>, MyRespawnLocation>(ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong>.Comparer);

                m_cachedLocations.Clear();
                foreach (var location in Provider.Locations)
                    m_cachedLocations.Add(location.Id, location);
            }

            public void ClearCached()
            {
                m_cachedLocations = null;
            }
        }

        /// <summary>
        /// One slot per provider id, keyed with the id type's own comparer.
        /// </summary>
        private readonly Dictionary<UniformRespawnProviderId, ProviderData> m_providers = new Dictionary<UniformRespawnProviderId, ProviderData>(UniformRespawnProviderId.Comparer);

        protected override bool IsSerialized => true;

        /// <summary>
        /// Writes only slots that hold a snapshot, so a registered provider that was never
        /// persisted is left out of the save. When the provider is live, its current locations are
        /// written rather than the older snapshot.
        /// </summary>
        protected override MyObjectBuilder_SessionComponent Serialize()
        {
            var builder = (MyObjectBuilder_MedievalRespawnComponent)base.Serialize();
            builder.CachedProviders.Capacity = m_providers.Count;
            foreach (var providerPair in m_providers)
            {
                var provider = providerPair.Value;
                if (provider.IsCached)
                {
                    var locations = provider.GetLocations();
                    var builderProviderCache = new MyObjectBuilder_MedievalRespawnComponent.ProviderCache
                    {
                        Id = providerPair.Key,
                        Locations = new List<MyObjectBuilder_RespawnLocation>(locations.Count)
                    };

                    foreach (var location in locations)
                    {
                        builderProviderCache.Locations.Add(location.Serialize());
                    }

                    builder.CachedProviders.Add(builderProviderCache);
                }
            }
            return builder;
        }

        protected override void Deserialize(MyObjectBuilder_SessionComponent objectBuilder)
        {
            base.Deserialize(objectBuilder);
            var builder = (MyObjectBuilder_MedievalRespawnComponent)objectBuilder;
            // Each loaded snapshot overwrites any slot already stored under its id, including one
            // that holds a registered provider.
            foreach (var cachedPair in builder.CachedProviders)
            {
                var providerData = new ProviderData(cachedPair.Locations);
                m_providers[cachedPair.Id] = providerData;
            }
        }

        /// <summary>
        /// These wrappers accept entity and session components alike and convert their ids to
        /// UniformRespawnProviderId, so both kinds share one map.
        /// </summary>
        public void RegisterComponent<TComponent>(TComponent provider)
            where TComponent : MyEntityComponent, IMyRespawnProvider
        {
            RegisterRespawn((UniformRespawnProviderId)provider.Id, provider);
        }

        public void UnRegisterComponent<TComponent>(TComponent provider)
            where TComponent : MyEntityComponent, IMyRespawnProvider
        {
            UnRegisterRespawn((UniformRespawnProviderId)provider.Id, provider);
        }

        public void PersistComponent<TComponent>(TComponent provider)
            where TComponent : MyEntityComponent, IMyRespawnProvider
        {
            PersistRespawn((UniformRespawnProviderId)provider.Id, provider);
        }

        public void DestroyComponentLocations<TComponent>(TComponent provider)
            where TComponent : MyEntityComponent, IMyRespawnProvider
        {
            DestroyLocations((UniformRespawnProviderId)provider.Id, provider);
        }

        public void RegisterSessionComponent<TComponent>(TComponent provider)
            where TComponent : MySessionComponent, IMyRespawnProvider
        {
            RegisterRespawn((UniformRespawnProviderId)provider.Id, provider);
        }

        public void UnRegisterSessionComponent<TComponent>(TComponent provider)
            where TComponent : MySessionComponent, IMyRespawnProvider
        {
            UnRegisterRespawn((UniformRespawnProviderId)provider.Id, provider);
        }

        public void PersistSessionComponent<TComponent>(TComponent provider)
            where TComponent : MySessionComponent, IMyRespawnProvider
        {
            PersistRespawn((UniformRespawnProviderId)provider.Id, provider);
        }

        public void DestroySessionComponentLocations<TComponent>(TComponent provider)
            where TComponent : MySessionComponent, IMyRespawnProvider
        {
            DestroyLocations((UniformRespawnProviderId)provider.Id, provider);
        }

        /// <summary>
        /// Reuses an existing slot so a snapshot loaded from the save stays attached once the
        /// provider returns.
        /// </summary>
        private void RegisterRespawn<TComponent>(UniformRespawnProviderId key, TComponent provider) where TComponent : IMyRespawnProvider
        {
            if (!m_providers.TryGetValue(key, out var providerData))
            {
                providerData = new ProviderData();
                m_providers[key] = providerData;
            }

            providerData.Provider = provider;
        }

        private void UnRegisterRespawn<TComponent>(UniformRespawnProviderId key, TComponent provider) where TComponent : IMyRespawnProvider
        {
            if (m_providers.TryGetValue(key, out var providerData))
            {
                //** If provider is being removed but data is cached, then keep information but clear the provider
                if (!providerData.IsCached)                    
                    m_providers.Remove(key);
                else
                    providerData.Provider = null;
            }
        }

        private void PersistRespawn<TComponent>(UniformRespawnProviderId key, TComponent provider) where TComponent : IMyRespawnProvider
        {
            if (m_providers.TryGetValue(key, out var providerData))
            {
                // Without a live provider there is nothing to copy, so the existing snapshot is
                // kept.
                if (providerData.Provider != null)
                    providerData.UpdateCache();
            }
        }

        private void DestroyLocations<TComponent>(UniformRespawnProviderId key, TComponent provider) where TComponent : IMyRespawnProvider
        {
            if (m_providers.TryGetValue(key, out var providerData))
            {
                // With no provider the slot only held a snapshot, so it is dropped entirely.
                // Otherwise only the snapshot goes, and a later UnRegister then removes the slot.
                if (providerData.Provider == null)
                {
                    m_providers.Remove(key);
                }
                else
                {
                    providerData.ClearCached();
                }
            }
        }

        public bool TryGetLocation(EntityComponentId component, ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong> respawn, out MyRespawnLocation location) =>
            TryGetLocation((UniformRespawnProviderId)component, respawn, out location);
        public bool TryGetLocation(SessionComponentId component, ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong> respawn, out MyRespawnLocation location) =>
            TryGetLocation((UniformRespawnProviderId)component, respawn, out location);
        /// <summary>
        /// Splits a uniform location id into its provider id and per-provider location id, then
        /// looks it up as below.
        /// </summary>
        public bool TryGetLocation(UniformRespawnLocationId locationId, out MyRespawnLocation location) => TryGetLocation(locationId.Provider, new ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong>(locationId.LocationId), out location);
        public bool TryGetLocation(UniformRespawnProviderId component, ObjectId<IMyRespawnProvider, MyRespawnLocation, ulong> respawn, out MyRespawnLocation location)
        {
            if (m_providers.TryGetValue(component, out var providerData))
            {
                return providerData.TryGet(respawn, out location);
            }
            // An unknown provider id yields false with a null location.
            location = null;
            return false;
        }

        /// <summary>
        /// Lazily walks every slot, live or snapshot, and yields each location valid for the
        /// identity paired with its provider id, in the map's enumeration order.
        /// </summary>
        public IEnumerable<MyTuple<UniformRespawnProviderId, MyRespawnLocation>> GetValidRespawns(long identityId)
        {
            foreach (var provider in m_providers)
            {
                foreach (var location in provider.Value.GetLocations())
                {
                    if (location.IsValidForIdentity(identityId))
                        yield return MyTuple.Create(provider.Key, location);
                }
            }
        }

        /// <summary>
        /// Same walk, restricted to locations of type TRespawn.
        /// </summary>
        public IEnumerable<MyTuple<UniformRespawnProviderId, TRespawn>> GetValidRespawns<TRespawn>(long identityId)
            where TRespawn : MyRespawnLocation
        {
            foreach (var provider in m_providers)
            {
                foreach (var location in provider.Value.GetLocations())
                {
                    if (location is TRespawn && location.IsValidForIdentity(identityId))
                        yield return MyTuple.Create(provider.Key, (TRespawn)location);
                }
            }
        }

        /// <summary>
        /// Yields every location of type TRespawn, whatever the identity.
        /// </summary>
        public IEnumerable<MyTuple<UniformRespawnProviderId, TRespawn>> GetRespawns<TRespawn>()
            where TRespawn : MyRespawnLocation
        {
            foreach (var provider in m_providers)
            {
                foreach (var tempLocation in provider.Value.GetLocations())
                {
                    if (tempLocation is TRespawn location)
                        yield return MyTuple.Create(provider.Key, location);
                }
            }
        }
    }
}
