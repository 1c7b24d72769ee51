// Stand-in for the engine's Sandbox.Definitions: scenario definitions (the default one found among those loaded) and scenario presets, kept as data.
using System.Collections.Generic;
using System.Linq;
using Sandbox.Engine.Networking;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_ScenarioDefinition))]
    public class MyScenarioDefinition : MyDefinitionBase
    {
        public const string DefaultSubtype = "Default";

        public bool IsDefault;
        public bool SupportsModdedPlanets;
        public List<MyObjectBuilder_WorldGeneratorOperation> WorldGeneratorOperations = new List<MyObjectBuilder_WorldGeneratorOperation>();

        // The scenario marked IsDefault, else the one named "Default", else the first public one; no id when none is loaded.
        public static MyDefinitionId Default
        {
            get
            {
                var scenarios = MyDefinitionManager.GetOfType<MyScenarioDefinition>().Where(s => s.Enabled).ToList();
                var scenario = scenarios.FirstOrDefault(s => s.IsDefault)
                    ?? scenarios.FirstOrDefault(s => s.Id.SubtypeName == DefaultSubtype)
                    ?? scenarios.FirstOrDefault(s => s.Public);
                return scenario?.Id ?? default;
            }
        }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_ScenarioDefinition)builder;
            IsDefault = ob.IsDefault;
            SupportsModdedPlanets = ob.SupportsModdedPlanets;
            WorldGeneratorOperations = ob.WorldGeneratorOperations ?? new List<MyObjectBuilder_WorldGeneratorOperation>();
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var ob = (MyObjectBuilder_ScenarioDefinition)base.GetObjectBuilder();
            ob.IsDefault = IsDefault;
            ob.SupportsModdedPlanets = SupportsModdedPlanets;
            ob.WorldGeneratorOperations = WorldGeneratorOperations;
            return ob;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ScenarioPreset))]
    public class MyScenarioPreset : MyDefinitionBase
    {
        public enum ModTypes
        {
            None,
            Official,
            World,
            Planet,
        }

        public int? Order;
        public string Thumbnail;
        public bool StartsImmediately;
        public bool IsDefault;
        public MyDefinitionId BaseScenario;
        public ulong? ModId;
        public ModTypes? ModType;
        public MyObjectBuilder_SessionSettings Settings;
        public MyModSetup Mods;

        public string DisplayName => DisplayNameText;
        public string Description => DescriptionText;

        public void Init(MyObjectBuilder_ScenarioPreset builder, MyModContext context)
        {
            Init(builder);
            Package = context ?? MyModContext.BaseGame;
        }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_ScenarioPreset)builder;
            Order = ob.Order;
            Thumbnail = ob.Thumbnail;
            StartsImmediately = ob.StartsImmediately;
            IsDefault = ob.IsDefault;
            BaseScenario = ob.BaseScenario;
            ModId = ob.ModId;
            ModType = (ModTypes?)ob.ModType;
            Settings = ob.Settings;
            Mods = new MyModSetup();
            if (ob.Mods != null)
                Mods.AddRange(ob.Mods);
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var ob = (MyObjectBuilder_ScenarioPreset)base.GetObjectBuilder();
            ob.Order = Order;
            ob.Thumbnail = Thumbnail;
            ob.StartsImmediately = StartsImmediately;
            ob.IsDefault = IsDefault;
            ob.BaseScenario = BaseScenario;
            ob.ModId = ModId;
            ob.ModType = (MyObjectBuilder_ScenarioPreset.ModTypes?)ModType;
            ob.Settings = Settings;
            ob.Mods = Mods != null ? new List<SerializableModReference>(Mods) : new List<SerializableModReference>();
            ob.Package = Package as MyModContext ?? MyModContext.BaseGame;
            return ob;
        }
    }
}
