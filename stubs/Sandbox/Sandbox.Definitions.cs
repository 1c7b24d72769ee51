// Stand-in for the engine's Sandbox.Definitions: the physical model handler, research (the entries it locks, read from data) and projectile ammo definitions.
using System.Collections.Generic;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.ObjectBuilders.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Definitions
{
    public class PhysicalModelDefinitionHandler : MyDefinitionHandler
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ResearchDefinition))]
    public class MyResearchDefinition : MyDefinitionBase
    {
        public readonly System.Collections.Generic.List<MyDefinitionId> Entries = new System.Collections.Generic.List<MyDefinitionId>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            foreach (var entry in ((MyObjectBuilder_ResearchDefinition)builder).Entries)
                Entries.Add(entry);
        }

        public static List<MyResearchDefinition> IsLockedBy(MyDefinitionId id)
        {
            var result = new List<MyResearchDefinition>();
            foreach (var research in MyDefinitionManager.GetOfType<MyResearchDefinition>())
                if (research.Entries.Contains(id))
                    result.Add(research);
            return result;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ProjectileAmmoDefinition))]
    public class MyProjectileAmmoDefinition : MyInventoryItemDefinition
    {
        public float DesiredSpeed;
        public float SpeedVar;
        public float MaxTrajectory;
        public float DragMultiplier;
        public float GravityMultiplier;
        public bool HeadShot;
        public float ProjectileHeadShotDamage;
        public float ProjectileMassDamage;
        public float VelocityDamageMultiplier;
        public float ProjectileHitImpulse;
        public float ProjectileTrailProbability;
        public float ProjectileTrailScale;
        public float ProjectileTrailWidth;
        public float TracersLength;
        public int TracersCount;
        public MyStringHash PhysicalMaterial;
        public MyStringId ProjectileTrailMaterial;
        public MyStringId TracersTextureMaterial;
        public Vector3 ProjectileTrailColor;
        public List<MyEffectOperation> AppliedEffects = new List<MyEffectOperation>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_ProjectileAmmoDefinition)builder;
            DesiredSpeed = ob.DesiredSpeed;
            SpeedVar = ob.SpeedVar;
            MaxTrajectory = ob.MaxTrajectory;
            DragMultiplier = ob.DragMultiplier;
            GravityMultiplier = ob.GravityMultiplier;
            HeadShot = ob.HeadShot;
            ProjectileHeadShotDamage = ob.ProjectileHeadShotDamage;
            ProjectileMassDamage = ob.ProjectileMassDamage;
            VelocityDamageMultiplier = ob.VelocityDamageMultiplier;
            ProjectileHitImpulse = ob.ProjectileHitImpulse;
            ProjectileTrailProbability = ob.ProjectileTrailProbability;
            ProjectileTrailScale = ob.ProjectileTrailScale;
            ProjectileTrailWidth = ob.ProjectileTrailWidth;
            TracersLength = ob.TracersLength;
            TracersCount = ob.TracersCount;
            PhysicalMaterial = MyStringHash.GetOrCompute(ob.PhysicalMaterial);
            ProjectileTrailMaterial = MyStringId.GetOrCompute(ob.ProjectileTrailMaterial);
            TracersTextureMaterial = MyStringId.GetOrCompute(ob.TracersTextureMaterial);
            ProjectileTrailColor = ob.ProjectileTrailColor;
            MyEffectOperation.DeserializeList(ob.AppliedEffects, AppliedEffects);
        }
    }
}
