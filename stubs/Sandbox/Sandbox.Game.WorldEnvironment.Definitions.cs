// Stand-in for the engine's Sandbox.Game.WorldEnvironment.Definitions: the world environment definition and growable and farmable item definitions, kept as data.
using System;
using System.Collections.Generic;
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

    public class MyWorldEnvironmentDefinition : MyDefinitionBase
    {
        public double SectorSize;
        public readonly MyEnvironmentItemTypes Types = new MyEnvironmentItemTypes();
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

        public void UpdateState(ref int step, ref long time)
        {
            while (step >= 0 && step < GrowthSteps.Length)
            {
                var current = GrowthSteps[step];
                if (current.TimeToNextStep < 0 || current.NextStep < 0 || time < current.TimeToNextStep)
                    break;
                time -= current.TimeToNextStep;
                step = current.NextStep;
            }
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_FarmableEnvironmentItemDefinition))]
    public class MyFarmableEnvironmentItemDefinition : MyGrowableEnvironmentItemDefinition
    {
        public float MaxSlope;
    }
}
