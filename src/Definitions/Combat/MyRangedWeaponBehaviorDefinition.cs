/*
 * Builds the runtime ranged weapon definition. Init copies the projectiles, timings, velocity,
 * movement deviation, sounds, reload costs and optional effects from the builder, and fills in
 * defaults where nullable values are absent. The first listed projectile becomes
 * DefaultProjectile, and every listed projectile goes into the Projectiles set.
 */
using System;
using System.Collections.Generic;
using ObjectBuilders.Definitions.Tools;
using Sandbox.Definitions.Components.Entity.Stats;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Definitions.Equipment;
using VRage.Audio;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Logging;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.Combat
{
    [MyDefinitionType(typeof(MyObjectBuilder_RangedWeaponBehaviorDefinition))]
    public class MyRangedWeaponBehaviorDefinition : MyHandItemBehaviorDefinition
    {
        /// <summary>
        /// The set uses MyDefinitionId.Comparer, so a projectile id listed twice in the builder is
        /// stored once.
        /// </summary>
        public readonly HashSet<MyDefinitionId> Projectiles = new HashSet<MyDefinitionId>(MyDefinitionId.Comparer);
        public MyDefinitionId DefaultProjectile;
        public float ShootVelocity = 60f;
        public float MovementDeviation { get; private set; }
        public MyStringId ShootAnimation;
        public int ShootTime;
        public int TimeBeforeReload;
        public int ReloadTime;
        public MyCueId ShootSound;
        public MyCueId ReloadSound;
        
        private List<MyActionCost> m_reloadCost = new List<MyActionCost>();
        public IReadOnlyList<MyActionCost> ReloadCost => m_reloadCost;

        public MyDefinitionId? IronsightEffect { get; private set; }

        public MyDefinitionId? ReloadEffect { get; private set; }

        public override bool HandlesInput { get { return true; } }


        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_RangedWeaponBehaviorDefinition)builder;

            // If the list is missing or empty, only an error is logged, and DefaultProjectile and
            // Projectiles are not assigned.
            if (ob.Projectiles != null && ob.Projectiles.Count > 0)
            {
                // Builder order matters here: whichever id comes first becomes the default
                // projectile.
                DefaultProjectile = ob.Projectiles[0];
                foreach (var proj in ob.Projectiles)
                    Projectiles.Add(proj);
            }
            else
                VRage.Logging.MyLog.Default.Error("hand item behavior definition: ammo definition {0} could not be found!", ob.Projectiles);

            ShootAnimation = MyStringId.NullOrEmpty;
            if (!string.IsNullOrWhiteSpace(ob.ShootAnimation))
                ShootAnimation = MyStringId.GetOrCompute(ob.ShootAnimation.ToLowerInvariant());

            // ShootTime, TimeBeforeReload and ReloadTime each default to 0 when the builder omits
            // them.
            ShootTime = 0;
            if (ob.ShootTime.HasValue)
                ShootTime = ob.ShootTime.Value;

            TimeBeforeReload = 0;
            if (ob.TimeBeforeReload.HasValue)
                TimeBeforeReload = ob.TimeBeforeReload.Value;

            ReloadTime = 0;
            if (ob.ReloadTime.HasValue)
                ReloadTime = ob.ReloadTime.Value;

            // The default of 60 is applied again here, so a repeated Init without a velocity
            // resets the value set by an earlier one.
            ShootVelocity = ob.ShootVelocity.HasValue ? ob.ShootVelocity.Value : 60f;

            // missed accuracy when moving
            MovementDeviation = 2.5f;
            // Defaults to 2.5 when the builder gives no value.
            if (ob.MovementDeviation.HasValue)
                MovementDeviation = ob.MovementDeviation.Value;

            // The cue ids are built straight from the sound names, with no check for empty names
            // here.
            ShootSound = new MyCueId(ob.ShootSoundName);
            ReloadSound = new MyCueId(ob.ReloadSoundName);

            // The list is cleared before it is refilled, so the reload costs match only the
            // current builder.
            m_reloadCost.Clear();
            if (ob.ReloadCost != null)
            {
                foreach (var statOB in ob.ReloadCost)
                {
                    var newAction = new MyActionCost();
                    newAction.Init(statOB);
                    m_reloadCost.Add(newAction);
                }
            }

            // Both effects are reset to null first, so an effect the builder omits does not carry
            // over from an earlier Init.
            IronsightEffect = null;
            if (ob.IronsightEffect.HasValue)
                IronsightEffect = ob.IronsightEffect.Value;

            ReloadEffect = null;
            if (ob.ReloadEffect.HasValue)
                ReloadEffect = ob.ReloadEffect.Value;
        }
    }
}
