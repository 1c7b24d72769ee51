/*
 * Enforces one surviving entity per tag on the server. MyUniqueEntityComponent instances register
 * here while the world loads, and when the session becomes ready one entity per tag is picked at
 * random and every other one is removed.
 */
using Medieval.Entities.Components;
using Medieval.ObjectBuilders.Components;
using Medieval.World.Persistence;
using Sandbox.Game.Multiplayer;
using VRage.Session;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace Medieval.GameSystems
{
	/// <summary>
	/// System that manages unique entities, such as ancient portals. There can be only one unique entity with a given tag.
	/// </summary>
	[MySessionComponent]
	[MyForwardDependency(typeof(MyInfiniteWorldPersistence))]
	public class MyUniqueEntitySystem : MySessionComponent
	{
		private MyListDictionary<MyStringId, MyUniqueEntityComponent> m_entitiesByTag = new MyListDictionary<MyStringId, MyUniqueEntityComponent>();

		/// <inheritdoc />
		protected override void OnSessionReady()
		{
			if ( !Sync.IsServer )
				return;

			foreach ( var list in m_entitiesByTag.Values )
			{
				// Next(list.Count) gives an index from 0 to Count - 1. The survivor loses its
				// unique component, while the other block entities are removed from their parent
				// grid and non-block entities are closed.
				var picked = MyRandom.Instance.Next(list.Count);
				for ( var i = 0; i < list.Count; i++ )
				{
					var ent = list[i].Entity;
					if ( i != picked )
					{
						var entityComp = ent.Get<MyBlockComponent>();
						if ( entityComp != null )
							ent.Parent.Get<MyGridDataComponent>().RemoveBlock(entityComp.Block, false);
						else
							ent.Close();
					}
					else
					{
						ent.Components.RemoveFirst<MyUniqueEntityComponent>();
					}
				}
			}
			// Dropping the map makes later Register calls no-ops, so the choice is made only once.
			m_entitiesByTag = null;
		}

		public void Register(MyUniqueEntityComponent comp)
		{
			if ( Sync.IsServer && m_entitiesByTag != null )
				m_entitiesByTag.Add(comp.Tag, comp);
		}
	}
}
