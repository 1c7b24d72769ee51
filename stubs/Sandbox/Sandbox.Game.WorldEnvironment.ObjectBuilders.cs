// Stand-in for the engine's Sandbox.Game.WorldEnvironment.ObjectBuilders: builders of environment modules, of a saved environment sector (its items, its storage modules' state and its sector's entity id), of the world environment definition (its item types) and of growable and farmable item definitions (their growth steps).
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Sandbox.Game.WorldEnvironment.ObjectBuilders
{
    public class MyObjectBuilder_GrowableEnvironmentItemDefinition : MyObjectBuilder_DefinitionBase
    {
        public class GrowthAction
        {
            [XmlAttribute] public string Name;
            [XmlAttribute] public string Type;
            [XmlAttribute] public string Subtype;
            [XmlAttribute] public int Min = 1;
            [XmlAttribute] public int Max = 1;
            [XmlAttribute] public int NextStep = -1;
        }

        public class GrowthStep
        {
            [XmlAttribute] public string Name;
            [XmlAttribute] public string ModelCollection;
            [XmlAttribute] public long TimeToNextStep = -1;
            [XmlAttribute] public int NextStep = -1;
            [XmlElement("Action")] public List<GrowthAction> Actions;
        }

        // The steps of growth (each lasting its time in game seconds before the next), the steps a new item starts in.
        [XmlElement("GrowthStep")] public List<GrowthStep> GrowthSteps;
        [XmlElement("StartingStep")] public List<int> StartingSteps;
        public string DeadState;
        public string EnvironmentItemType;
    }

    public class MyObjectBuilder_FarmableEnvironmentItemDefinition : MyObjectBuilder_GrowableEnvironmentItemDefinition
    {
        public float MaxSlope;
    }

    public class MyObjectBuilder_WorldEnvironmentDefinition : MyObjectBuilder_DefinitionBase
    {
        public class ItemType
        {
            [XmlAttribute] public string Name;
            // Full names of the sector modules (proxies) that handle items of this type.
            [XmlElement("ProxyModule")] public List<string> ProxyModules;
        }

        public double SectorSize = 64;
        [XmlElement("ItemType")] public List<ItemType> ItemTypes;
    }

    public class MyObjectBuilder_EnvironmentModuleBase : MyObjectBuilder_Base
    {
    }

    public class MyObjectBuilder_GrowableEnvironmentModule : MyObjectBuilder_EnvironmentModuleBase
    {
        public struct GrowthStepInfo
        {
            [XmlAttribute]
            public int Position;
            [XmlAttribute]
            public int Step;
            [XmlAttribute]
            public long Time;
            [XmlAttribute]
            public short DefinitionIndex;
        }

        public List<GrowthStepInfo> SavedGrowthSteps = new List<GrowthStepInfo>();
    }

    public class MyObjectBuilder_EnvironmentSector : MyObjectBuilder_Base
    {
        public struct Module
        {
            // The storage module's class (assembly-qualified name).
            [XmlAttribute] public string Type;
            public MyObjectBuilder_EnvironmentModuleBase Builder;
        }

        public long SectorId;
        // The entity id of the sector that views it (which tree pieces name as their origin).
        public long EntityId;
        public List<Module> SavedModules;
        // Where the sector is, and its items in their order.
        public VRageMath.Vector3D Position;
        public List<ItemInfo> Items;
    }
}
