// Stand-in for the engine's Sandbox.Definitions.Components.Entity.Stats.Effects: entity effect definitions and the effect operations and action costs read from builders.
using System;
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.Utils;

namespace Sandbox.Definitions.Components.Entity.Stats.Effects
{
    [MyDefinitionType(typeof(MyObjectBuilder_EntityEffectDefinition))]
    public class MyEntityEffectDefinition : MyDefinitionBase
    {
        public MyStringHash Category;
        public TimeSpan? Duration;
        public MyStringHash EffectType;
        public System.Type EffectBuilderType;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_EntityStatEffectDefinition))]
    public class MyEntityStatEffectDefinition : MyEntityEffectDefinition
    {
        public MyStringHash Stat;
        public float ValuePerSecond;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            Stat = MyStringHash.GetOrCompute(((MyObjectBuilder_EntityStatEffectDefinition)builder).Stat);
            ValuePerSecond = ((MyObjectBuilder_EntityStatEffectDefinition)builder).ValuePerSecond;
        }
    }

    public class MyEffectOperation
    {
        public enum Operations
        {
            Add,
            Remove,
            Replace,
            RemoveAdd,
        }

        public Operations Operation;
        public MyDefinitionId EffectId;
        public MyDefinitionId? ReplaceEffect;
        public MyStringHash Category;

        public void Init(MyObjectBuilder_EffectOperation builder)
        {
            Operation = builder.Operation;
            EffectId = builder.EffectId;
            ReplaceEffect = builder.ReplaceEffect.HasValue ? builder.ReplaceEffect.Value : (MyDefinitionId?)null;
            Category = MyStringHash.GetOrCompute(builder.Category);
        }

        public static void DeserializeList(IEnumerable<MyObjectBuilder_EffectOperation> builders, List<MyEffectOperation> operations)
        {
            operations.Clear();
            if (builders == null)
                return;
            foreach (var builder in builders)
            {
                var operation = new MyEffectOperation();
                operation.Init(builder);
                operations.Add(operation);
            }
        }
    }

    public class MyWeaponEffect : MyEffectOperation
    {
        [Flags]
        public enum ContactTypes
        {
            None = 0,
            NoHit = 1,
            Blocked = 2,
            Hit = 4,
            Any = NoHit | Blocked | Hit,
        }

        [Flags]
        public enum HitRegions
        {
            None = 0,
            Head = 1,
            Chest = 2,
            Back = 4,
            LeftArm = 8,
            RightArm = 16,
            Feet = 32,
            Any = Head | Chest | Back | LeftArm | RightArm | Feet,
        }

        [Flags]
        public enum AffecteeSetting
        {
            None = 0,
            Self = 1,
            Target = 2,
        }

        public ContactTypes ContactType = ContactTypes.Any;
        public HitRegions HitRegion = HitRegions.Any;
        public AffecteeSetting Affectee = AffecteeSetting.Target;
        public List<MyEffectOperation> Effects = new List<MyEffectOperation>();

        public void Init(MyObjectBuilder_WeaponEffect builder)
        {
            Init((MyObjectBuilder_EffectOperation)builder);
            ContactType = builder.ContactType;
            HitRegion = builder.HitRegion;
            Affectee = builder.Affectee;
            DeserializeList(builder.Effects, Effects);
        }
    }

    public class MyActionCost
    {
        public MyStringHash Stat;
        public float Cost;
        public float Min;
        public float Max;

        public void Init(MyObjectBuilder_ActionCost builder)
        {
            Stat = MyStringHash.GetOrCompute(builder.Stat);
            Cost = builder.Cost;
            Min = builder.Min;
            Max = builder.Max;
        }
    }
}
