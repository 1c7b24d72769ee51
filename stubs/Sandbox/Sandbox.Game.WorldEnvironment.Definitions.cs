// Stand-in for the engine's Sandbox.Game.WorldEnvironment.Definitions: the world environment definition (its item types and their modules) and growable and farmable item definitions (their growth steps, which time spends), read from data.
using System;
using System.Collections.Generic;
using System.Linq;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.WorldEnvironment.ObjectBuilders;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace Sandbox.Game.WorldEnvironment.Definitions
{
    public class MyItemTypeDefinition
    {
        public struct Module
        {
            public Type Type;
        }

        public MyStringHash Name;
        public Module[] ProxyModules;
    }

    public class MyEnvironmentItemTypes
    {
        public readonly Dictionary<string, MyItemTypeDefinition> ItemTypes = new Dictionary<string, MyItemTypeDefinition>();

        public MyItemTypeDefinition GetTypeDefinition(string name) => ItemTypes[name];

        public MyItemTypeDefinition TryGetTypeDefinition(string name)
        {
            ItemTypes.TryGetValue(name, out var type);
            return type;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_WorldEnvironmentDefinition))]
    public class MyWorldEnvironmentDefinition : MyDefinitionBase
    {
        public double SectorSize;
        public readonly MyEnvironmentItemTypes Types = new MyEnvironmentItemTypes();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_WorldEnvironmentDefinition)builder;
            SectorSize = ob.SectorSize;
            foreach (var type in ob.ItemTypes ?? new List<MyObjectBuilder_WorldEnvironmentDefinition.ItemType>())
                Types.ItemTypes[type.Name] = new MyItemTypeDefinition
                {
                    Name = MyStringHash.GetOrCompute(type.Name),
                    ProxyModules = (type.ProxyModules ?? new List<string>()).Select(name => new MyItemTypeDefinition.Module { Type = FindType(name) }).ToArray(),
                };
        }

        private static Type FindType(string name) => AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(name)).FirstOrDefault(type => type != null);
    }

    public class MyStepSampler
    {
        public int[] Steps = Array.Empty<int>();

        public int Sample(float seed) => Steps.Length == 0 ? 0 : Steps[Math.Min(Steps.Length - 1, (int)(seed * Steps.Length))];
    }

    [MyDefinitionType(typeof(MyObjectBuilder_GrowableEnvironmentItemDefinition))]
    public class MyGrowableEnvironmentItemDefinition : MyDefinitionBase
    {
        public class GrowableActionData : MyEnvironmentActionData
        {
            public MyDefinitionId? Id;
            public int Min;
            public int Max;
            public int NextStep = -1;
        }

        public class ItemGrowthStep
        {
            public string Name;
            public MyStringHash ModelCollectionSubtypeId;
            public long TimeToNextStep = -1;
            public int NextStep = -1;
            public readonly Dictionary<MyStringHash, GrowableActionData> Actions = new Dictionary<MyStringHash, GrowableActionData>();
        }

        public ItemGrowthStep[] GrowthSteps = Array.Empty<ItemGrowthStep>();
        public MyStepSampler StartingSteps = new MyStepSampler();
        public string DeadState;
        public string EnvironmentItemType;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_GrowableEnvironmentItemDefinition)builder;
            DeadState = ob.DeadState;
            EnvironmentItemType = ob.EnvironmentItemType;
            StartingSteps.Steps = ob.StartingSteps?.ToArray() ?? new[] { 0 };
            GrowthSteps = (ob.GrowthSteps ?? new List<MyObjectBuilder_GrowableEnvironmentItemDefinition.GrowthStep>()).Select(step =>
            {
                var growthStep = new ItemGrowthStep { Name = step.Name, ModelCollectionSubtypeId = MyStringHash.GetOrCompute(step.ModelCollection), TimeToNextStep = step.TimeToNextStep, NextStep = step.NextStep };
                foreach (var action in step.Actions ?? new List<MyObjectBuilder_GrowableEnvironmentItemDefinition.GrowthAction>())
                    growthStep.Actions[MyStringHash.GetOrCompute(action.Name)] = new GrowableActionData
                    {
                        Id = action.Type == null ? (MyDefinitionId?)null : new MyDefinitionId(VRage.ObjectBuilder.MyObjectBuilderType.Parse(action.Type), action.Subtype),
                        Min = action.Min,
                        Max = action.Max,
                        NextStep = action.NextStep,
                    };
                return growthStep;
            }).ToArray();
        }

        // Spends the elapsed time on the steps it completes; time is then what is left of the step reached, or -1 when it grows no further.
        public void UpdateState(ref int step, ref long time)
        {
            while (step >= 0 && step < GrowthSteps.Length)
            {
                var current = GrowthSteps[step];
                if (current.TimeToNextStep < 0 || current.NextStep < 0)
                {
                    time = -1;
                    return;
                }
                if (time < current.TimeToNextStep)
                {
                    time = current.TimeToNextStep - time;
                    return;
                }
                time -= current.TimeToNextStep;
                step = current.NextStep;
            }
            time = -1;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_FarmableEnvironmentItemDefinition))]
    public class MyFarmableEnvironmentItemDefinition : MyGrowableEnvironmentItemDefinition
    {
        public float MaxSlope;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MaxSlope = ((MyObjectBuilder_FarmableEnvironmentItemDefinition)builder).MaxSlope;
        }
    }
}
