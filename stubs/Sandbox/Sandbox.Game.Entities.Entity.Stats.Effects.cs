// Stand-in for the engine's Sandbox.Game.Entities.Entity.Stats.Effects: entity effects (made by [MyEntityEffect] from their definition, kept with their owner and activation time; a stat effect changes its stat per second) and the multiplier interfaces effects offer.
using System;
using System.Collections.Generic;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Game.Entities.Entity.Stats;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Common;
using VRage.Game.Entity;
using VRage.ObjectBuilders.Components.Entity.Stats;
using VRage.Utils;

namespace Sandbox.Game.Entities.Entity.Stats.Effects
{
    public class MyEntityEffectAttribute : MyFactoryTagAttribute
    {
        public MyEntityEffectAttribute(Type objectBuilderType, bool mainBuilder = true) : base(objectBuilderType, mainBuilder)
        {
        }
    }

    [MyEntityEffect(typeof(MyObjectBuilder_EntityEffect))]
    public class MyEntityEffect
    {
        private DateTime m_activated;

        public MyEntityEffectDefinition Definition { get; private set; }
        public long ApplicantEntityId { get; private set; }
        public MyEntityStatComponent Owner { get; private set; }
        public bool IsActive => Owner != null;
        public bool WantsTick { get; protected set; }
        public TimeSpan TimeSinceActivation => IsActive ? DateTime.UtcNow - m_activated : TimeSpan.Zero;

        public static MyEntityEffect Create(MyEntityEffectDefinition definition, long applicantEntityId)
        {
            var factory = MyObjectFactory<MyEntityEffectAttribute, MyEntityEffect>.Get();
            MyEntityEffect effect = null;
            var builderType = definition.EffectBuilderType;
            if (builderType != null)
                effect = factory.CreateInstance(builderType);
            effect ??= definition is MyEntityStatEffectDefinition ? new MyEntityStatEffect() : new MyEntityEffect();
            effect.Init(definition, applicantEntityId);
            return effect;
        }

        public virtual void Init(MyEntityEffectDefinition definition, long applicantEntityId)
        {
            Definition = definition;
            ApplicantEntityId = applicantEntityId;
        }

        public virtual void Activate(MyEntityStatComponent owner)
        {
            Owner = owner;
            m_activated = DateTime.UtcNow;
        }

        public virtual void Deactivate() => Owner = null;

        public virtual void Tick(float timeSinceUpdate)
        {
        }

        public virtual MyObjectBuilder_EntityEffect Serialize()
        {
            var builder = MyObjectFactory<MyEntityEffectAttribute, MyEntityEffect>.Get().CreateObjectBuilder<MyObjectBuilder_EntityEffect>(this) ?? new MyObjectBuilder_EntityEffect();
            builder.DefinitionId = Definition?.Id ?? default;
            builder.ApplicantEntityId = ApplicantEntityId;
            return builder;
        }

        public virtual void Deserialize(MyObjectBuilder_EntityEffect builder)
        {
            ApplicantEntityId = builder.ApplicantEntityId;
        }
    }

    public class MyEffectMultiplier
    {
        private int m_multiplier;

        public int Multiplier => m_multiplier;

        public void AddMultiplier(int multiplier) => m_multiplier += multiplier;
    }

    public class MyEntityStatEffect : MyEntityEffect
    {
        public MyEffectMultiplier Regen { get; } = new MyEffectMultiplier();

        // Changes the effect's stat by its definition's value per second (regeneration when positive).
        public override void Tick(float timeSinceUpdate)
        {
            base.Tick(timeSinceUpdate);
            if (Definition is MyEntityStatEffectDefinition definition && definition.ValuePerSecond != 0 && Owner.TryGetStat(definition.Stat, out var stat))
                stat.SetCurrent(stat.Current + definition.ValuePerSecond * timeSinceUpdate);
        }
    }

    public class MyCompositeEntityEffect : MyEntityEffect
    {
        public List<MyEntityEffect> Children { get; } = new List<MyEntityEffect>();
    }

    public interface IMyRangedWeaponMultiplier
    {
        void UpdateAccuracy(ref float value);
        void UpdateReloadSpeed(ref float value);
    }

    public interface IMyToolEfficiencyMultiplier
    {
    }
}
