/*
 * Gives a banner its owner from the entity's bindable respawn component. On scene add it caches
 * that component's bound id and subscribes to its changes. Each change updates the cache and
 * reports the old and new ids through OwnerChanged, and scene removal unsubscribes.
 */
#region Using Directives

using VRage.Components;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Utils;
using ObjectBuilders.Components;

#endregion

namespace Medieval.Entities.Components
{
	[VRage.Game.Components.MyComponent(typeof(MyObjectBuilder_BoundBannerComponent))]
	public class MyBoundBannerComponent : MyEntityBannerComponent
	{
		/// <summary>
		/// Found on the same entity in OnAddedToScene; while it is null, GetOwnerId reports 0.
		/// </summary>
		protected MyBindableRespawnComponent m_respawnComp;

		private long m_boundId;

		public override string DebugName
		{
			get
			{
				return GetType().Name;
			}
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			// is called during init from container addscene -> components set && starter loaded is true
			if (!Entity.Components.TryGet(out m_respawnComp))
				return;

			// Caching and subscribing both depend on this flag, and OnRemovedFromScene checks the
			// same flag before removing the handler.
			if (!m_dependenciesLoaded)
				return;

			m_boundId = m_respawnComp.BoundId;

			m_respawnComp.BoundIdChanged += OnBoundIdChanged;
		}

		public override void OnRemovedFromScene()
		{
			if (m_dependenciesLoaded)
			{
				// deinit from removescene -> while this containers/entity is alive, isn't affected by entity ondispose,
				//	components are nulled and starterloaded is false

				m_respawnComp.BoundIdChanged -= OnBoundIdChanged;
			}

			base.OnRemovedFromScene();
		}

		protected override long GetOwnerId()
		{
			if (m_respawnComp == null)
				return 0L;

			// Returns the cached id, which only OnAddedToScene and OnBoundIdChanged update.
			return m_boundId;
		}

		private void OnBoundIdChanged(long boundId)
		{
			long oldId = m_boundId;
			m_boundId = boundId;

			// The old id goes first, so a change from 5 to 9 is reported as (5, 9).
			OwnerChanged(null, oldId, boundId);
		}
	}
}
