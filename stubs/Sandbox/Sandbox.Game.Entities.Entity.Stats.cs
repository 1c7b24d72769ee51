// Stand-in for the engine's Sandbox.Game.Entities.Entity.Stats: entity stats (a value kept between a minimum and a maximum) and the stat component, made from its definition's stats and effects and saved with their values, that holds them and ticks its effects each second of the session's clock; a death (Health down to its minimum) raised for the component and for all.
using System;
using System.Collections.Generic;
using Sandbox.Definitions.Components.Entity.Stats;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Game.Entities.Entity.Stats.Effects;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Utils;

namespace Sandbox.Game.Entities.Entity.Stats
{
    public class MyStatValue
    {
        public MyStatValue(float value) => Value = value;

        public float Value { get; set; }

        public void AddValue(float value) => Value += value;

        public static implicit operator float(MyStatValue value) => value.Value;

        public override string ToString() => Value.ToString();
    }

    public class MyEntityStat
    {
        private float m_current;

        public MyEntityStat(MyEntityStatDefinition definition)
        {
            Definition = definition;
            StatId = definition?.Id.SubtypeId ?? MyStringHash.NullOrEmpty;
            Min = definition?.MinValue ?? 0;
            Max = new MyStatValue(definition?.MaxValue ?? 100);
            m_current = definition?.Initial ?? Max;
        }

        public event Action<MyEntityStat, float, float> OnValueChanged;

        public MyEntityStatDefinition Definition { get; }
        public MyStringHash StatId { get; }
        public float Min { get; set; }
        public MyStatValue Max { get; }
        public float Value => m_current;

        public float Current
        {
            get => m_current;
            set => SetCurrent(value);
        }

        public float CurrentRatio => Max > Min ? (m_current - Min) / (Max - Min) : 0;

        /// <summary>
        /// The sync argument is ignored in this stub, so a change stays local; the engine's stat
        /// sends the new value to other clients when sync is true.
        /// </summary>
        public void SetCurrent(float value, bool sync = true)
        {
            var old = m_current;
            m_current = Math.Max(Min, Math.Min(Max, value));
            if (old != m_current)
                OnValueChanged?.Invoke(this, old, m_current);
        }

        public static implicit operator float(MyEntityStat stat) => stat.m_current;
    }

    [MyComponent(typeof(MyObjectBuilder_EntityStatComponent))]
    public class MyEntityStatComponent : MyEntityComponent
    {
        public class DelayedEffect
        {
            public MyEntityStatComponent StatComponent;
            public MyEffectOperation Operation;
            public long SourceEntityId;
        }

        private readonly Dictionary<MyStringHash, MyEntityStat> m_stats = new Dictionary<MyStringHash, MyEntityStat>();
        private readonly Dictionary<MyStringHash, MyEntityEffect> m_effects = new Dictionary<MyStringHash, MyEntityEffect>();
        private readonly List<DelayedEffect> m_operations = new List<DelayedEffect>();
        private event Action<MyEntity> Died;

        public event Action<MyEntityStatComponent, MyStringHash, MyEntityEffect> OnEffectAdded;
        public event Action<MyEntityStatComponent, MyStringHash, MyEntityEffect> OnEffectRemoved;
        public event Action<MyEntityStatComponent, MyDefinitionId> OnItemConsumed;

        public IEnumerable<MyEntityStat> Stats => m_stats.Values;

        public override bool IsSerialized => true;

        public override void Deserialize(VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            foreach (var saved in ((MyObjectBuilder_EntityStatComponent)builder).Stats)
                GetStat(MyStringHash.GetOrCompute(saved.Name))?.SetCurrent(saved.Value, false);
        }

        public override VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_EntityStatComponent)base.Serialize(copy);
            foreach (var stat in m_stats.Values)
                builder.Stats.Add(new MyObjectBuilder_EntityStatComponent.StatValue { Name = stat.StatId.String, Value = stat.Current });
            return builder;
        }

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            if (definition is not MyEntityStatComponentDefinition statDefinition)
                return;
            foreach (var statId in statDefinition.Stats)
            {
                var stat = MyDefinitionManager.Get<MyEntityStatDefinition>(statId, false);
                if (stat != null)
                    AddStat(stat);
                else
                    Log.Error($"Stat component {definition.Id}: unknown stat {statId}.");
            }
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if (Definition is MyEntityStatComponentDefinition statDefinition)
                foreach (var effectId in statDefinition.Effects)
                    if (!HasEffect(effectId))
                        AddEffect(effectId, Entity.EntityId);
            AddScheduledUpdate(TickEffects, 1000);
        }

        public override void OnRemovedFromScene()
        {
            RemoveScheduledUpdate(TickEffects);
            base.OnRemovedFromScene();
        }

        // Each effect ticks with the seconds passed; stat effects change their stat as their definition says.
        private void TickEffects(long deltaMilliseconds)
        {
            foreach (var effect in new List<MyEntityEffect>(m_effects.Values))
                if (effect.IsActive)
                    effect.Tick(deltaMilliseconds / 1000f);
        }

        public MyEntityStat AddStat(MyEntityStatDefinition definition)
        {
            var stat = new MyEntityStat(definition);
            m_stats[stat.StatId] = stat;
            stat.OnValueChanged += OnStatValueChanged;
            return stat;
        }

        private void OnStatValueChanged(MyEntityStat stat, float oldValue, float newValue)
        {
            if (stat.StatId == MyStringHash.GetOrCompute("Health") && newValue <= stat.Min && oldValue > stat.Min)
            {
                Extensions.MyEntityHealthExtensions.RaiseOnDied(Entity);
                Died?.Invoke(Entity);
            }
        }

        public bool TryGetStat(MyStringHash statId, out MyEntityStat stat) => m_stats.TryGetValue(statId, out stat);

        public MyEntityStat GetStat(MyStringHash statId) => m_stats.TryGetValue(statId, out var stat) ? stat : null;

        public MyEntityStat GetHealth() => GetStat(MyStringHash.GetOrCompute("Health"));

        public MyEntityStat GetStamina() => GetStat(MyStringHash.GetOrCompute("Stamina"));

        public MyEntityStat GetFood() => GetStat(MyStringHash.GetOrCompute("Food"));

        public bool IsDead()
        {
            var health = GetHealth();
            return health != null && health.Current <= health.Min;
        }

        public void RegisterOnDiedEvent(Action<MyEntity> handler) => Died += handler;

        public void UnregisterOnDiedEvent(Action<MyEntity> handler) => Died -= handler;

        public void RaiseItemConsumed(MyDefinitionId item) => OnItemConsumed?.Invoke(this, item);

        public IEnumerable<MyEntityEffect> GetEffects() => m_effects.Values;

        public bool HasEffect(MyStringHash category) => m_effects.ContainsKey(category);

        public bool HasEffect(MyDefinitionId effectId)
        {
            foreach (var effect in m_effects.Values)
                if (effect.Definition?.Id == effectId)
                    return true;
            return false;
        }

        public bool TryGetEffect(MyStringHash category, out MyEntityEffect effect) => m_effects.TryGetValue(category, out effect);

        public bool TryGetEffect(MyDefinitionId effectId, out MyEntityEffect effect)
        {
            foreach (var candidate in m_effects.Values)
                if (candidate.Definition?.Id == effectId)
                {
                    effect = candidate;
                    return true;
                }
            effect = null;
            return false;
        }

        public MyEntityEffect AddEffect(MyDefinitionId effectId, long applicantEntityId = 0)
        {
            var definition = MyDefinitionManager.Get<MyEntityEffectDefinition>(effectId);
            if (definition == null)
                return null;
            var effect = MyEntityEffect.Create(definition, applicantEntityId);
            var category = definition.Category == MyStringHash.NullOrEmpty ? definition.Id.SubtypeId : definition.Category;
            if (m_effects.TryGetValue(category, out var old))
                RemoveEffect(old);
            m_effects[category] = effect;
            effect.Activate(this);
            OnEffectAdded?.Invoke(this, category, effect);
            return effect;
        }

        public bool RemoveEffect(MyDefinitionId effectId) => TryGetEffect(effectId, out var effect) && RemoveEffect(effect);

        public bool RemoveEffect(MyEntityEffect effect)
        {
            foreach (var pair in m_effects)
                if (pair.Value == effect)
                {
                    m_effects.Remove(pair.Key);
                    effect.Deactivate();
                    OnEffectRemoved?.Invoke(this, pair.Key, effect);
                    return true;
                }
            return false;
        }

        public DelayedEffect AddOperation(MyEffectOperation operation, long sourceEntityId = 0)
        {
            var delayed = new DelayedEffect { StatComponent = this, Operation = operation, SourceEntityId = sourceEntityId };
            m_operations.Add(delayed);
            switch (operation.Operation)
            {
                case MyEffectOperation.Operations.Add:
                    AddEffect(operation.EffectId, sourceEntityId);
                    break;
                case MyEffectOperation.Operations.Remove:
                    RemoveEffect(operation.EffectId);
                    break;
                case MyEffectOperation.Operations.Replace:
                    if (operation.ReplaceEffect.HasValue)
                        RemoveEffect(operation.ReplaceEffect.Value);
                    AddEffect(operation.EffectId, sourceEntityId);
                    break;
            }
            return delayed;
        }

        public void CancelOperation(DelayedEffect delayed) => m_operations.Remove(delayed);
    }
}
