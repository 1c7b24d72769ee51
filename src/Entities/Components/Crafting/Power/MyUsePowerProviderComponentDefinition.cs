/*
 * Definition settings and saved state for the use-driven power provider. Missing settings default
 * to continuous mode with zero times. Init logs an error when LinkedUseObject is blank, or when
 * non-continuous mode has no ProvidedPower, but loading continues with those values.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.Entities.Components.Crafting.Power
{
	[MyDefinitionType(typeof(MyObjectBuilder_UsePowerProviderComponentDefinition), null)]
	public class MyUsePowerProviderComponentDefinition : MyMultiComponentDefinition
	{
		public bool IsContinuous { get; private set; }
		/// <summary>
		/// Dummy name that AppliesTo matches against; when null, the provider applies to every
		/// dummy.
		/// </summary>
		public string LinkedUseObject { get; private set; }
		/// <summary>
		/// Length of the full-power part of a non-continuous burst, before WindDownTime is added.
		/// </summary>
		public TimeSpan ProvidedPower { get; private set; }
		public TimeSpan WindUpTime { get; private set; }
		/// <summary>
		/// Zero makes power stop at once on release or at the end of a burst.
		/// </summary>
		public TimeSpan WindDownTime { get; private set; }

		/// <summary>
		/// Names raised on the component event bus when power starts and stops, and reported by
		/// HasEvent.
		/// </summary>
		public string StartPowerEvent { get; private set; }
		public string StopPowerEvent { get; private set; }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_UsePowerProviderComponentDefinition settings = builder as MyObjectBuilder_UsePowerProviderComponentDefinition;

			IsContinuous = settings.IsContinuous ?? true;
			LinkedUseObject = settings.LinkedUseObject;
			ProvidedPower = settings.ProvidedPower ?? TimeSpan.FromTicks(0);
			WindUpTime = settings.WindUpTime ?? TimeSpan.FromTicks(0);
			WindDownTime = settings.WindDownTime ?? TimeSpan.FromTicks(0);

			StartPowerEvent = settings.StartPowerEvent;
			StopPowerEvent = settings.StopPowerEvent;

			if(string.IsNullOrWhiteSpace(LinkedUseObject))
			{
				Log.Error($"Missing dummy name value for {nameof(LinkedUseObject)}.");
			}
			if(!IsContinuous)
			{
				if(ProvidedPower.Ticks == 0)
				{
					Log.Error($"No value set for {nameof(ProvidedPower)}, but mode is not continuous.");
				}
			}			
		}
	}

	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_UsePowerProviderComponentDefinition : MyObjectBuilder_MultiComponentDefinition
	{
		public bool? IsContinuous;
		public string LinkedUseObject;
		public TimeDefinition? ProvidedPower;
		public TimeDefinition? WindUpTime;
		public TimeDefinition? WindDownTime;
		public string StartPowerEvent;
		public string StopPowerEvent;
	}

	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_UsePowerProviderComponent : MyObjectBuilder_MultiComponent
	{
		/// <summary>
		/// Absolute game time in ticks at which power ends, left null when no time remains.
		/// </summary>
		public long? PoweredUntil;
	}
}
