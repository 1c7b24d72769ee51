/*
 * Serialized form of the barbarian behavior definition. Nullable fields let an absent element be
 * told apart from a zero, so MyBarbarianBehaviorDefinition.Init can apply its own defaults.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using VRageMath;

namespace Medieval.Entities.Components.AI
{
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	[MyObjectBuilderDefinition(null)]
	public class MyObjectBuilder_BarbarianBehaviorDefinition : MyObjectBuilder_BaseAIBehaviorDefinition
	{
		public TimeDefinition? WanderIdleTime;
        public TimeDefinition? BaseAttackWindow;
        public TimeDefinition? AttackDecisionWindow;
        public TimeDefinition? BlockDelayWindow;
        public TimeDefinition? HeavyAttackChargeTime;
        /// <summary>
        /// Unlike the timing fields, this gets no default when omitted.
        /// </summary>
        public SerializableRange? LightAttacksBeforeHeavy;

        public float? DisengageRange;
        public float? ChaseRange;
        public float? AttackRange;

        public string DeathEvent;
        public string PainEvent;
        public string AttackEvent;
        public string AlertEvent;

        /// <summary>
        /// Copied unchanged into the definition's Torch.
        /// </summary>
        public SerializableDefinitionId? Torch;
    }
}
