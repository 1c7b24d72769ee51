/*
 * A mechanical power component that draws power from its group and offers that power through two
 * power provider interfaces. The powered state is true only while Group is set and powered, and
 * PowerChanged passes each new state to both PowerStateChanged and OnPowerChanged. Friction comes
 * from the definition and is 1 when no matching definition is given. Queries over time report the
 * full window as available while powered, and consuming or returning power changes nothing here.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.MechanicalPower;
using Medieval.Entities.Components.Crafting;
using Medieval.Entities.Components.Crafting.Power;
using Medieval.ObjectBuilders.Components.MechanicalPower;
using VRage;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;

namespace Medieval.MechanicalPower
{
    [MyComponent(typeof(MyObjectBuilder_MechanicalSinkComponent))]
    public class MyMechanicalSinkComponent : MyMechanicalComponentBase, IMyPowerProvider, IPowerProvider
    {
        protected MyMechanicalSinkComponentDefinition Definition;

        /// <summary>
        /// A null Group means the sink is not connected to any mechanical group, so it counts as
        /// unpowered.
        /// </summary>
        public bool IsPowered => Group != null && Group.IsPowered;
        
        public event Action<IMyPowerProvider, bool>	PowerStateChanged;
        
        public bool IsReady { get; protected set; }
        
        public event Action<IMyPowerProvider, bool>	ReadyStateChanged;
        
        public void TryStart() { }

        public void TryStop() { }
        
        /// <inheritdoc />
        public override string DebugName => "Mechanical Power Sink";

        public string ProviderName => MyTexts.GetString(MyMedievalTexts.PowerProviderName_Mechanical);
        
        /// <inheritdoc/>
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            
            // A definition of another type leaves Definition null and sets the friction to 1.
            Definition = definition as MyMechanicalSinkComponentDefinition;
            if (Definition == null)
            {
                Friction = 1;
                return;
            }

            Friction = Definition.Friction;
        }
        
        /// <inheritdoc />
        protected override void PowerChanged()
        {
            base.PowerChanged();

            // The state is read after the base update, so both events report the group's state as
            // it is now.
            var isPowered = Group != null && Group.IsPowered;
            PowerStateChanged?.Invoke(this, isPowered);
            OnPowerChanged?.Invoke(this, isPowered);
        }

        /// <inheritdoc />
        public override void DebugDraw()
        {
            base.DebugDraw();
            
            if (Entity == null)
                return;
            
            // Draws a label starting with S- that shows rotation and friction. It uses the group's
            // node color, or DodgerBlue when there is no group.
            VRageRender.MyRenderProxy.DebugDrawText3D(
                Entity.WorldMatrix.Translation,
                $"S- (R:{Rotation} F:{Friction})",
                Group != null ? Group.NodeColor : Color.DodgerBlue, 0.5f);
        }

        /// <summary>
        /// Efficiency is all or nothing: 1 while the group is powered, otherwise 0.
        /// </summary>
        public float PowerEfficiency
        {
            get
            {
                if (Group == null || !Group.IsPowered)
                    return 0;
                
                return 1f;
            }
        }

        public string PowerProviderName => MyTexts.GetString(MyMedievalTexts.PowerProviderName_Mechanical);

        public IEnumerable<MyInventoryBase> AdditionalInventories { get { yield break; } }

        public event PowerStateChangedDelegate OnPowerChanged;

        /// <summary>
        /// The whole window counts as power while powered. For example, 10 s to 15 s gives 5 s, and
        /// an unpowered sink gives zero.
        /// </summary>
        public TimeSpan ComputePotentialPower(TimeSpan startTime, TimeSpan endTime)
        {
            if (Group != null && Group.IsPowered)
                return endTime - startTime;
            
            return new TimeSpan(0);
        }

        public TimeSpan ConsumePotentialPower(TimeSpan consumedTime)
        {
            // Returns zero whatever consumedTime is, so the caller is never told that any time was
            // used up.
            return new TimeSpan(0);
        }

        public bool TryConsumePower(TimeSpan amount)
        {
            // The requested amount is ignored. The call succeeds exactly when the group is
            // powered, and nothing is subtracted anywhere.
            return Group != null && Group.IsPowered;
        }

        public void ReturnPower(TimeSpan amount)
        {
        }
    }
}
