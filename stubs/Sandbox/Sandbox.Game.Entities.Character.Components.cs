// Stand-in for the engine's Sandbox.Game.Entities.Character.Components: the character pickup, detector and death components (plain); the shapecast detector, the character's targeting component, made from its builder.
using System;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.EntityComponents.Character;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRageMath;

namespace Sandbox.Game.Entities.Character.Components
{
    public class MyCharacterPickupComponent : MyEntityComponent
    {
        protected MyCharacterDetectorComponent m_detector;
        protected MyCharacterSoundComponent m_sound;

        public event Action<MyCharacterPickupComponent> OnPickupEventFired;

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            m_detector = Container.Get<MyCharacterDetectorComponent>();
            m_sound = Container.Get<MyCharacterSoundComponent>();
        }

        public virtual MyEntity InteractedEntity => null;

        public virtual void PickUp()
        {
        }

        public virtual void PickUpContinues()
        {
        }

        public virtual void PickUpFinished(bool fromTap = false)
        {
        }

        public virtual void QuickPickUp(MyEntity entity)
        {
        }

        // The pickup animation's event fires the pickup; with no animation here it fires at once.
        public virtual void PickUpEntity(MyEntity entity, int amount)
        {
            PlayPickupAnimation(entity, amount);
            OnPickupEventFired?.Invoke(this);
        }

        protected virtual void PlayPickupAnimation(MyEntity actee, int amount)
        {
        }

        public void PlayPickupParticleEffect(Vector3D position, MyDefinitionId? definitionId)
        {
        }

        protected void RaisePickupEventFired() => OnPickupEventFired?.Invoke(this);
    }

    public class MyObjectBuilder_CharacterDetectorComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_CharacterDetectorComponent))]
    public class MyCharacterDetectorComponent : MyTargetingComponentBase
    {
        public IMyUseObject UseObject { get; set; }
        public MyEntity DetectedEntity { get; set; }
        public Vector3D HitPosition { get; set; }
    }

    public class MyObjectBuilder_CharacterShapecastDetectorComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_CharacterShapecastDetectorComponent))]
    public class MyCharacterShapecastDetectorComponent : MyCharacterDetectorComponent
    {
        // A character's reach: how far from it a detected target may be.
        public override float GetDetectionDistance() => 5f;
    }

    public class MyDeathComponent : MyEntityComponent
    {
        public float RespawnCounter;

        public bool TryRevive() => false;
    }
}
