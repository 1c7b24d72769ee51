/*
 * Keeps a per-planet map from wonder entity id to the wonder's area, texture and world position,
 * and keeps clients' copies of that map in step. On the server, AddWonder records a marker and
 * subscribes to its type and position changes. Each change rebuilds the record and broadcasts it
 * through AddOnClient or UpdateOnClient, while RemoveWonder drops the record and broadcasts
 * RemoveOnClient. Area lookups need AreasComponent, which is fetched only on the server when the
 * component enters the scene, so AddWonder must come after OnAddedToScene. Serialize groups the
 * records by area, and Deserialize flattens them back into the map.
 */
using System.Collections.Generic;
using Medieval.Entities.Components.Features;
using Medieval.Entities.Components.Planet.AreaContents;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components.Planet.Wonders;
using Sandbox.Game.Multiplayer;
using VRage.Components;
using VRage.Game.Components;
using VRage.Network;
using VRage.Utils;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace Medieval.Entities.Components.Planet.Wonders
{
	[MyComponent(typeof(MyObjectBuilder_PlanetWonderTrackerComponent))]
	[MyDependency(typeof(MyPlanetAreasComponent))]
	[ReplicatedComponent]
	public class MyPlanetWonderTrackerComponent : MyEntityComponent, IMyEventProxy, IMyEventOwner
	{
		/// <summary>
		/// Keyed by the marker entity's EntityId, so adding the same entity again overwrites its
		/// record rather than duplicating it.
		/// </summary>
		private Dictionary<long, MyWonderContentInfo> m_wonders = new Dictionary<long, MyWonderContentInfo>();

		public IReadOnlyDictionary<long, MyWonderContentInfo> Wonders => m_wonders;

		public MyPlanetAreasComponent AreasComponent
		{
			get;
			private set;
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			if (!Sync.IsServer)
				return;

			// Left null on clients; the area lookups below run only from server-side calls and
			// from handlers subscribed on the server.
			AreasComponent = base.Entity.Components.Get<MyPlanetAreasComponent>();
		}

		public override void OnRemovedFromScene()
		{
			base.OnRemovedFromScene();

			if (!Sync.IsServer)
				return;

			AreasComponent = null;
		}

		public void AddWonder(MyWonderMarkerComponent wonderComp)
		{
			if (!Sync.IsServer)
				return;
			var wonderPos = wonderComp.Entity.GetPosition();
			// GetArea is given the wonder's position relative to the planet entity, not its world
			// position.
			var areaId = AreasComponent.GetArea(wonderPos - base.Entity.GetPosition());
			var wonderInfo = new MyWonderContentInfo
			{
				AreaId = areaId,
				RelatedEntityId = wonderComp.Entity.EntityId,
				MapLayerTexture = wonderComp.Texture,
				WorldPosition = wonderPos,
			};
			m_wonders[wonderInfo.RelatedEntityId] = wonderInfo;
			// Clients receive the full record, including the server-computed AreaId, because their
			// AreasComponent is never set.
			MyMultiplayer.RaiseEvent(this, (MyPlanetWonderTrackerComponent x) => x.AddOnClient, wonderInfo);
			wonderComp.OnTypeChanged += OnWonderTypeChanged;
			// Moving the marker recomputes its area, so the map follows a wonder that moves into
			// another area.
			wonderComp.Entity.PositionComp.OnPositionChanged += OnPositionChanged;
		}

		private void OnPositionChanged(MyPositionComponentBase obj)
		{
			// If the marker component is gone, the handler unsubscribes itself and leaves the
			// stored record unchanged.
			var wonderComp = obj.Entity.Components.Get<MyWonderMarkerComponent>();
			if (wonderComp == null)
			{
				obj.OnPositionChanged -= OnPositionChanged;
				return;
			}
			var wonderPos = wonderComp.Entity.GetPosition();
			var areaId = AreasComponent.GetArea(wonderPos - base.Entity.GetPosition());
			var wonderInfo = new MyWonderContentInfo
			{
				AreaId = areaId,
				RelatedEntityId = wonderComp.Entity.EntityId,
				MapLayerTexture = wonderComp.Texture,
				WorldPosition = wonderPos
			};
			m_wonders[wonderInfo.RelatedEntityId] = wonderInfo;
			// Position updates reuse the add event, since both just overwrite the record by id.
			MyMultiplayer.RaiseEvent(this, (MyPlanetWonderTrackerComponent x) => x.AddOnClient, wonderInfo);
		}

		[Event(null, 98)]
		[Reliable]
		[Broadcast]
		private void AddOnClient(MyWonderContentInfo wonderInfo)
		{
			m_wonders[wonderInfo.RelatedEntityId] = wonderInfo;
		}

		public void RemoveWonder(MyWonderMarkerComponent wonderComp)
		{
			if (!Sync.IsServer)
				return;
			long entityId = wonderComp.Entity.EntityId;
			// Removing an unknown id changes nothing in the map; the unsubscriptions and the
			// broadcast still happen.
			if (m_wonders.ContainsKey(entityId))
				m_wonders.Remove(entityId);
			wonderComp.OnTypeChanged -= OnWonderTypeChanged;
			wonderComp.Entity.PositionComp.OnPositionChanged -= OnPositionChanged;
			MyMultiplayer.RaiseEvent(this, (MyPlanetWonderTrackerComponent x) => x.RemoveOnClient, entityId);
		}

		[Event(null, 118)]
		[Reliable]
		[Broadcast]
		private void RemoveOnClient(long entityId)
		{
			if (m_wonders.ContainsKey(entityId))
				m_wonders.Remove(entityId);
		}

		private void OnWonderTypeChanged(MyWonderMarkerComponent wonderComp, MyStringHash name, MyStringHash texture)
		{
			var wonderPos = wonderComp.Entity.GetPosition();
			var areaId = AreasComponent.GetArea(wonderPos - base.Entity.GetPosition());
			var wonderInfo = new MyWonderContentInfo
			{
				AreaId = areaId,
				RelatedEntityId = wonderComp.Entity.EntityId,
				MapLayerTexture = wonderComp.Texture,
				WorldPosition = wonderPos
			};
			m_wonders[wonderInfo.RelatedEntityId] = wonderInfo;
			MyMultiplayer.RaiseEvent(this, (MyPlanetWonderTrackerComponent x) => x.UpdateOnClient, wonderInfo);
		}

		[Event(null, 142)]
		[Reliable]
		[Broadcast]
		private void UpdateOnClient(MyWonderContentInfo wonderInfo)
		{
			m_wonders[wonderInfo.RelatedEntityId] = wonderInfo;
		}

		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			var builder = base.Serialize(copy) as MyObjectBuilder_PlanetWonderTrackerComponent;
			var areas = new Dictionary<long, MyWonderAreaInfo>();
			foreach (var w in m_wonders)
			{
				// One area entry is built per distinct AreaId; for wonders 5 and 9 in area 2 and
				// wonder 7 in area 3, two entries result, holding two wonders and one wonder.
				if (!areas.TryGetValue(w.Value.AreaId, out var wonderAreaInfo))
				{
					wonderAreaInfo = new MyWonderAreaInfo
					{
						AreaId = w.Value.AreaId,
						Wonders = new List<MyWonderContentSerializedInfo>()
					};
					areas[w.Value.AreaId] = wonderAreaInfo;
				}
				// The texture hash is stored as its string, and Deserialize turns it back into a
				// hash with GetOrCompute.
				var serializedInfo = new MyWonderContentSerializedInfo { MapLayerTexture = w.Value.MapLayerTexture.String, RelatedEntityId = w.Value.RelatedEntityId, WorldPosition = w.Value.WorldPosition };
				wonderAreaInfo.Wonders.Add(serializedInfo);
			}
			foreach (var area in areas)
				builder.Areas.Add(area.Value);
			return builder;
		}

		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			var tracker = builder as MyObjectBuilder_PlanetWonderTrackerComponent;
			foreach (var area in tracker.Areas)
			{
				var areaWonders = new MyAreaWonders(this);
				foreach (var w in area.Wonders)
				{
					var wonderInfo = new MyWonderContentInfo { AreaId = area.AreaId, RelatedEntityId = w.RelatedEntityId, MapLayerTexture = MyStringHash.GetOrCompute(w.MapLayerTexture), WorldPosition = w.WorldPosition };
					// Records are written into the existing map by id, so entries already present
					// under other ids stay.
					m_wonders[wonderInfo.RelatedEntityId] = wonderInfo;
				}
			}
			base.Deserialize(tracker);
		}

		public override bool IsSerialized => true;
    }
}
