// Stand-in for the engine's Sandbox.ObjectBuilders.Definitions: object builders of the hand item (durability, material, emotes, behaviours), durable item, research and projectile ammo (speed, damage, trail, effects) definitions.
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace Sandbox.ObjectBuilders.Definitions
{
    public class MyObjectBuilder_HandItemDefinition : MyObjectBuilder_InventoryItemDefinition
    {
        public int MaxDurability;
        public string PhysicalMaterial;
        public bool AllowEmotes = true;
        public SerializableDefinitionId[] Behaviors;
    }

    public class MyObjectBuilder_DurableItemDefinition : MyObjectBuilder_HandItemDefinition
    {
        public SerializableDefinitionId? BrokenItem;
    }

    public class MyObjectBuilder_ResearchDefinition : MyObjectBuilder_DefinitionBase
    {
        // What the research unlocks (recipes, blocks, items).
        [System.Xml.Serialization.XmlArrayItem("Entry")]
        public List<SerializableDefinitionId> Entries = new List<SerializableDefinitionId>();
    }

    public class MyObjectBuilder_ProjectileAmmoDefinition : MyObjectBuilder_InventoryItemDefinition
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
        public string PhysicalMaterial;
        public string ProjectileTrailMaterial;
        public string TracersTextureMaterial;
        public SerializableVector3 ProjectileTrailColor;
        [XmlArrayItem("Effect")]
        public List<MyObjectBuilder_EffectOperation> AppliedEffects;
    }
}
