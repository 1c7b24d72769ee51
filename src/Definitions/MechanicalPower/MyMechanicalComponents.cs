/*
 * Turns mechanical power object builders into runtime definitions for switches, transmissions,
 * sinks, sources and windmills. Every class derives from MyMechanicalComponentBaseDefinition,
 * whose Init copies the connection names and hashes the two rotation animation names. Each
 * subclass Init calls base.Init first and then casts the builder to its own type. As a result a
 * windmill is filled in layers: the base fields first, then the source fields, then its own.
 * Nullable builder values fall back to fixed defaults, so every numeric field has a value after
 * Init.
 */
using Medieval.ObjectBuilders.Definitions.MechanicalPower;
using Sandbox.Game;
using System.Collections.Generic;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Library.Utils;
using VRage.Utils;

namespace Medieval.Definitions.MechanicalPower
{
	#region MyMechanicalSwitchComponentDefinition

	/// <summary>
	/// Adds no data to the base definition; it exists so the switch builder type maps to its own
	/// definition class.
	/// </summary>
	[MyDefinitionType(typeof(MyObjectBuilder_MechanicalSwitchComponentDefinition))]
	public class MyMechanicalSwitchComponentDefinition : MyMechanicalComponentBaseDefinition
	{
		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
		}
	}

	#endregion

	#region MyMechanicalComponentBaseDefinition

	[MyDefinitionType(typeof(MyObjectBuilder_MechanicalComponentBaseDefinition))]
	public class MyMechanicalComponentBaseDefinition : MyEntityComponentDefinition
	{
		/// <summary>
		/// Starts empty and only gains entries during Init, so a builder without connections leaves
		/// an empty list rather than null.
		/// </summary>
		public List<string> Connections = new List<string>();

		/// <summary>
		/// Stored as string hashes so they can be compared without comparing strings.
		/// </summary>
		public MyStringHash ClockwiseAnimation { get; private set; }
		public MyStringHash CounterClockwiseAnimation { get; private set; }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			MyObjectBuilder_MechanicalComponentBaseDefinition componentBuilder = (MyObjectBuilder_MechanicalComponentBaseDefinition)builder;

			// A null or empty builder list leaves Connections untouched.
			if (componentBuilder.Connections != null && componentBuilder.Connections.Count > 0)
			{
				foreach (string filter in componentBuilder.Connections)
				{
					Connections.Add(filter);
				}
			}

			ClockwiseAnimation = MyStringHash.GetOrCompute(componentBuilder.ClockwiseAnimation);
			CounterClockwiseAnimation = MyStringHash.GetOrCompute(componentBuilder.CounterClockwiseAnimation);
		}
	}

	#endregion

	#region MyMechanicalTransmissionComponentDefinition
	/// <summary>
	/// Adds no data to the base definition; the cast only checks that the builder is a transmission
	/// builder.
	/// </summary>
	[MyDefinitionType(typeof(MyObjectBuilder_MechanicalTransmissionComponentDefinition))]
	public class MyMechanicalTransmissionComponentDefinition : MyMechanicalComponentBaseDefinition
	{
		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			MyObjectBuilder_MechanicalTransmissionComponentDefinition rotatableBuilder = (MyObjectBuilder_MechanicalTransmissionComponentDefinition)builder;
		}
	}
	#endregion

	#region MyMechanicalSinkComponentDefinition
	[MyDefinitionType(typeof(MyObjectBuilder_MechanicalSinkComponentDefinition))]
	public class MyMechanicalSinkComponentDefinition : MyMechanicalComponentBaseDefinition
	{
		/// <summary>
		/// Defaults to 1 when the builder leaves it unset.
		/// </summary>
		public int Friction;


		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_MechanicalSinkComponentDefinition sinkBuilder = (MyObjectBuilder_MechanicalSinkComponentDefinition)builder;

			Friction = sinkBuilder.Friction ?? 1;
		}
	}
	#endregion

	#region MyMechanicalSourceComponentDefinition
	[MyDefinitionType(typeof(MyObjectBuilder_MechanicalSourceComponentDefinition))]
	public class MyMechanicalSourceComponentDefinition : MyMechanicalComponentBaseDefinition
	{
		public int Friction;
		/// <summary>
		/// Defaults to 5 when unset; a source with friction 1 and no output setting therefore ends
		/// up with Friction 1 and MaxPowerOutput 5.
		/// </summary>
		public int MaxPowerOutput;
		/// <summary>
		/// Falls back to Clockwise when the builder gives no direction.
		/// </summary>
		public MyObjectBuilder_MechanicalSourceComponentDefinition.MechanicalPowerRotationDirection Rotation;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_MechanicalSourceComponentDefinition sourceBuilder = (MyObjectBuilder_MechanicalSourceComponentDefinition)builder;

			Friction = sourceBuilder.Friction ?? 1;
			MaxPowerOutput = sourceBuilder.MaxPowerOutput ?? 5;
			Rotation = sourceBuilder.Rotation ?? MyObjectBuilder_MechanicalSourceComponentDefinition.MechanicalPowerRotationDirection.Clockwise;
		}
	}
	#endregion

	#region MyBlockWindmillComponentDefinition
	[MyDefinitionType(typeof(MyObjectBuilder_BlockWindmillComponentDefinition))]
	public class MyBlockWindmillComponentDefinition : MyMechanicalSourceComponentDefinition
	{
		/// <summary>
		/// Defaults to 20.0 when unset.
		/// </summary>
		public float MaxAltitudeDelta;
		/// <summary>
		/// An unset builder value becomes the type's default value.
		/// </summary>
		public InterpolationMethod PowerInterpolation;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_BlockWindmillComponentDefinition windmillBuilder = (MyObjectBuilder_BlockWindmillComponentDefinition)builder;

			MaxAltitudeDelta = windmillBuilder.MaxAltitudeDelta ?? 20.0f;
			PowerInterpolation = windmillBuilder.PowerInterpolation ?? default(InterpolationMethod);
		}
	}
	#endregion
}
