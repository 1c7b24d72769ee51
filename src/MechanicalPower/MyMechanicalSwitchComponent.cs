/*
 * A transmission component that can be switched in and out of the mechanical system and saves its
 * on/off state. Switching on registers the component and plays the switch_on animation, while
 * switching off unregisters it and plays switch_off. While it is off, UpdateRegistration does
 * nothing, so the base class cannot register it again. While it is in the scene it listens for
 * start_mechanical_animation and schedules a callback that sets the animation speed from the
 * group's relative power and updates the animations. Power changes set the same speed.
 */
using Medieval.Definitions.MechanicalPower;
using Medieval.Entities.Cube;
using Medieval.ObjectBuilders.Components.MechanicalPower;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace Medieval.MechanicalPower
{
    [MyComponent(typeof(MyObjectBuilder_MechanicalSwitchComponent))]
    public class MyMechanicalSwitchComponent : MyMechanicalTransmissionComponent, IMySwitchableBlock, IMyComponentEventProvider
    {
        private MyMechanicalSwitchComponentDefinition m_definition;

        /// <summary>
        /// Starts as true, so a switch that has never been saved begins switched on.
        /// </summary>
        private bool m_isSwitchedOn = true;

        /// <inheritdoc />
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            
            // ReSharper disable once SuspiciousTypeConversion.Global
            m_definition = definition as MyMechanicalSwitchComponentDefinition;
        }

        /// <inheritdoc />
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            // ReSharper disable once SuspiciousTypeConversion.Global
            var objectBuilder = builder as MyObjectBuilder_MechanicalSwitchComponent;
            // Restores the state written by Serialize.
            m_isSwitchedOn = objectBuilder.IsSwitchedOn;
        }

        /// <inheritdoc />
        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var objectBuilder = base.Serialize(copy);
            (objectBuilder as MyObjectBuilder_MechanicalSwitchComponent).IsSwitchedOn = m_isSwitchedOn;
            return objectBuilder;
        }

        /// <summary>
        /// Returning true makes the component always take part in saving, so the switch state
        /// written by Serialize is kept.
        /// </summary>
        public override bool IsSerialized => true;

        /// <inheritdoc />
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            
            // This hook is paired with the unhook in OnRemovedFromScene, so the handler is
            // attached only while the component is in the scene.
            Container.HookEvent("start_mechanical_animation", HandleStartMechanicalAnimationEvent);
        }

        /// <inheritdoc />
        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();
            
            Container.UnHookEvent("start_mechanical_animation", HandleStartMechanicalAnimationEvent);
        }

        private void HandleStartMechanicalAnimationEvent(string obj)
        {
            // The event itself changes nothing. The work is handed to a scheduled callback
            // instead.
            AddScheduledCallback(StartMechanicalAnimations, 1);
        }

        [Update(false)]
        void StartMechanicalAnimations(long deltaFrames)
        {
            // if group is null then the block is unpowered
            if (PowerGroup != null)
                SetPlaybackSpeed(PowerGroup.RelativePower);
            UpdateAnimations();
        }

        /// <inheritdoc />
        [Update(false)]
        protected override void UpdateRegistration(long deltaFrames)
        {
            // Skipping the base step while switched off keeps the base class from adding the
            // component back into the mechanical system.
            if(!m_isSwitchedOn)
                return;
            
            base.UpdateRegistration(deltaFrames);
        }

        /// <inheritdoc/>
        protected override void PowerChanged()
        {
            base.PowerChanged();
            
            // if group is null then the block is unpowered
            if (PowerGroup != null)
                SetPlaybackSpeed(PowerGroup.RelativePower); 
        }

        public Matrix WorldMatrix => (Matrix)Entity.PositionComp.WorldMatrix;
        public MyRenderComponentBase Render => Entity.Render;

        /// <summary>
        /// The choice follows Group, not m_isSwitchedOn. A component with no group is switched on,
        /// and one in a group is switched off.
        /// </summary>
        public void SwitchState()
        {
            if (Group == null)
                SwitchOn();
            else 
                SwitchOff();
        }

        void SwitchOn(bool instant = false)
        {
            RegisterInMechanicalSystem();
            // The instant flag only changes the second argument passed to PlayAnimation, 0.5
            // instead of 0.
            PlayAnimation(MyStringHash.GetOrCompute("switch_on"), instant ? 0.5f : 0.0f);
            m_isSwitchedOn = true;
        }

        void SwitchOff(bool instant = false)
        {
            // The component is removed from the current System when there is one, before the base
            // class unregisters it.
            System?.Unregister(this);
            UnregisterFromMechanicalSystem();
            PlayAnimation(MyStringHash.GetOrCompute("switch_off"), instant ? 0.5f : 0.0f);
            m_isSwitchedOn = false;
        }
        
        /// <inheritdoc />
        public override bool HasEvent(string eventName)
        {
            // Declaring this event lets the container hook the handler added in OnAddedToScene.
            if (eventName == "start_mechanical_animation")
                return true;
            
            return base.HasEvent(eventName);
        }
    }
}
