/*
 * Holds the timing and range settings for the environment rules session component, read from an
 * object builder whose fields are all optional. Init starts each value at a built-in default and
 * overrides it only when the XML supplies one.
 */
using System;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.GameSystems.EnvironmentRules
{
	[MyDefinitionType(typeof(MyObjectBuilder_EnvironmentRulesSystemDefinition))]
	public class MyEnvironmentRulesSystemDefinition : MySessionComponentDefinition
	{
		public TimeSpan ObservationInterval { get; private set; }
		public double CombatRange { get; private set; }
		public TimeSpan CombatTimeout { get; private set; }
		public TimeSpan MinimumCrossfadeDuration { get; private set; }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_EnvironmentRulesSystemDefinition rulesSystemBuilder = builder as MyObjectBuilder_EnvironmentRulesSystemDefinition;
			// The defaults are a 1 second observation interval, a combat range of 50, a 15 second
			// combat timeout and a 3 second minimum crossfade. For example, omitting CombatTimeout
			// keeps 15 seconds.
			ObservationInterval = new TimeSpan(0, 0, 1);
			if (rulesSystemBuilder.ObservationInterval.HasValue)
			{
				// Each supplied TimeDefinition is converted to TimeSpan by an explicit cast.
				// CombatRange is a plain double and needs no cast.
				ObservationInterval = (TimeSpan)rulesSystemBuilder.ObservationInterval.Value;
			}
			CombatRange = 50.0;
			if (rulesSystemBuilder.CombatRange.HasValue)
			{
				CombatRange = rulesSystemBuilder.CombatRange.Value;
			}
			CombatTimeout = new TimeSpan(0, 0, 15);
			if (rulesSystemBuilder.CombatTimeout.HasValue)
			{
				CombatTimeout = (TimeSpan)rulesSystemBuilder.CombatTimeout.Value;
			}
			MinimumCrossfadeDuration = new TimeSpan(0, 0, 3);
			if (rulesSystemBuilder.MinimumCrossfadeDuration.HasValue)
			{
				MinimumCrossfadeDuration = (TimeSpan)rulesSystemBuilder.MinimumCrossfadeDuration.Value;
			}
		}
	}

    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_EnvironmentRulesSystemDefinition : MyObjectBuilder_SessionComponentDefinition
    {
        /// <summary>
        /// Nullable so that an absent element can be told apart from a zero value; Init relies on
        /// this to keep its defaults.
        /// </summary>
        public TimeDefinition? ObservationInterval;
        public double? CombatRange;
        public TimeDefinition? CombatTimeout;
        public TimeDefinition? MinimumCrossfadeDuration;
    }
}
