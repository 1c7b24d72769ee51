/*
 * Holds a crank's tuning values and its looping action sound. Init copies the angular impulse and
 * velocity limit from the crank definition. Adding the component to an entity creates a 3D sound
 * emitter bound to that entity. PlaySoundLoop and StopSoundLoop start and stop the sound, and
 * register or unregister the fixed-step Update that drives the emitter. m_isPlayingSound records
 * whether Update is registered.
 */
using Medieval.Definitions.Entities;
using Medieval.ObjectBuilders.Components.Mechanical;
using Sandbox.Game.Entities;
using VRage.Components;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;

namespace Medieval.Entities.Components.Mechanical
{
    [MyComponent(typeof(MyObjectBuilder_CrankComponent))]
    public class MyCrankComponent : MyEntityComponent
    {
        private MyCrankComponentDefinition m_definition;

        private MyEntity3DSoundEmitter m_soundEmitter;

        public float AngularImpulse;
        public float AngularVelocityLimit;

        private bool m_isPlayingSound;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyCrankComponentDefinition;

            // With a definition of another type the two public tuning fields keep their defaults
            // (zero) and m_definition stays null.
            if (m_definition is null)
            {
                return;
            }

            AngularImpulse = m_definition.AngularImpulse;
            AngularVelocityLimit = m_definition.AngularVelocityLimit;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            if (Entity is null) return;

            m_soundEmitter = new MyEntity3DSoundEmitter();
            m_soundEmitter.AttachToEntity(Entity);
        }

        public override void OnBeforeRemovedFromContainer()
        {
            base.OnBeforeRemovedFromContainer();

            if (m_soundEmitter is not null)
            {
                m_soundEmitter.StopSound(true);
                m_soundEmitter = null;
            }

            // The fixed update is registered only while the loop plays, so it is removed here only
            // in that case.
            if (!m_isPlayingSound)
            {
                return;
            }

            RemoveFixedUpdate(Update);
            m_isPlayingSound = false;
        }

        [FixedUpdate(false)]
        public void Update()
        {
            m_soundEmitter.Update();
        }

        public void PlaySoundLoop()
        {
            if (m_definition.ActionSound is null)
            {
                return;
            }

            m_soundEmitter.PlaySound(m_definition.ActionSound, true, force2D: true);

            // The flag stops Update from being registered twice when the sound is restarted while
            // already looping.
            if (m_isPlayingSound) return;

            m_isPlayingSound = true;
            AddFixedUpdate(Update);
        }

        public void StopSoundLoop()
        {
            m_soundEmitter.StopSound();

            if (!m_isPlayingSound) return;

            RemoveFixedUpdate(Update);
            m_isPlayingSound = false;
        }
    }
}
