/*
 * Turns a barbarian behavior object builder into read-only settings. Each timing or range the
 * builder leaves unset is replaced by a fixed default. Squared copies of the three ranges are
 * computed once here. Event names, the torch id and the light-attack range are copied as given and
 * stay null when absent.
 */
using System;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using VRageMath;

namespace Medieval.Entities.Components.AI
{
	[MyDefinitionType(typeof(MyObjectBuilder_BarbarianBehaviorDefinition), null)]
	public class MyBarbarianBehaviorDefinition : MyBaseAIBehaviorDefinition
    {
        public TimeSpan WanderIdleTime { get; private set; }
        public TimeSpan BaseAttackWindow { get; private set; }
        public TimeSpan AttackDecisionWindow { get; private set; }
        public TimeSpan BlockDelayWindow { get; private set; }
        public TimeSpan HeavyAttackChargeTime { get; private set; }
        public SerializableRange? LightAttacksBeforeHeavy { get; private set; }

        public float DisengageRange { get; private set; }
        public float DisengageRangeSq { get; private set; }
        public float ChaseRange { get; private set; }
        public float ChaseRangeSq { get; private set; }
        public float AttackRange { get; private set; }
        public float AttackRangeSq { get; private set; }

        public string DeathEvent { get; private set; }
        public string PainEvent { get; private set; }
        public string AttackEvent { get; private set; }
        public string AlertEvent { get; private set; }

        public MyDefinitionId? Torch { get; private set; }


		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			// Throws an InvalidCastException if the builder is of any other type.
			var ob = (MyObjectBuilder_BarbarianBehaviorDefinition)builder;
            WanderIdleTime = ob.WanderIdleTime ?? TimeSpan.FromSeconds(10);
            BaseAttackWindow = ob.BaseAttackWindow ?? TimeSpan.FromSeconds(1.7);
            AttackDecisionWindow = ob.AttackDecisionWindow ?? TimeSpan.FromSeconds(0.5);
            BlockDelayWindow = ob.BlockDelayWindow ?? TimeSpan.FromSeconds(0.2);
            // A missing charge time becomes zero.
            HeavyAttackChargeTime = ob.HeavyAttackChargeTime ?? TimeSpan.FromSeconds(0);
            // No default here: this stays null when the builder leaves it out.
            LightAttacksBeforeHeavy = ob.LightAttacksBeforeHeavy;

            DisengageRange = ob.DisengageRange ?? 70f;
            // Each range is stored squared as well. For example, the defaults 70, 0.3 and 1.3 give
            // 4900, 0.09 and 1.69.
            DisengageRangeSq = DisengageRange * DisengageRange;
            ChaseRange = ob.ChaseRange ?? 0.3f;
            ChaseRangeSq = ChaseRange * ChaseRange;
            AttackRange = ob.AttackRange ?? 1.3f;
            AttackRangeSq = AttackRange * AttackRange;

            // These names are copied unchecked and may be null.
            DeathEvent = ob.DeathEvent;
            PainEvent = ob.PainEvent;
            AttackEvent = ob.AttackEvent;
            AlertEvent = ob.AlertEvent;

            Torch = ob.Torch;
		}
    }
}
