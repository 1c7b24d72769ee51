/*
 * Shows an entity's owner on its banner by reading the owner id from the entity's ownership
 * component. The base OwnerChanged handler is subscribed to that component's owner changes, but
 * only once the base class reports its dependencies loaded. Removal unsubscribes under the same
 * flag, so attaching and detaching stay paired.
 */
using ObjectBuilders.Components;
using Sandbox.Game.GameSystems;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity.EntityComponents;
using VRage.Utils;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_OwnershipBannerComponent))]
    [MyDependency(typeof(MyEntityOwnershipComponent))]
    public class MyOwnershipBannerComponent : MyEntityBannerComponent
    {
        private MyEntityOwnershipComponent m_ownershipComponent;

        public override void OnAddedToContainer()
        {
            // Without an ownership component the base setup is skipped entirely, so the banner is
            // never initialised for such entities.
            Entity.Components.TryGet<MyEntityOwnershipComponent>(out m_ownershipComponent);
            if (m_ownershipComponent == null)
                return;

            base.OnAddedToContainer();
            if (!m_dependenciesLoaded)
                return;
            m_ownershipComponent.OwnerChanged += OwnerChanged;
        }

        public override void OnBeforeRemovedFromContainer()
        {
            if (m_dependenciesLoaded)
                m_ownershipComponent.OwnerChanged -= OwnerChanged;
            base.OnBeforeRemovedFromContainer();
        }

        protected override long GetOwnerId()
        {
            if (m_ownershipComponent == null)
                return 0;

            return m_ownershipComponent.OwnerId;
        }
    }
}
