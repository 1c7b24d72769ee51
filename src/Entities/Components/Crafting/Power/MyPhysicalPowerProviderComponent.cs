/*
 * Supplies crafting power for a time window that opens when a configured tool is swung at the
 * entity. ReceiveSwing looks up the tool behavior id in the definition's ToolMapping and sets
 * m_poweredUntil to the session's elapsed game time plus the mapped duration. It then raises
 * OnPowerChanged and schedules HandlePowerExhausted to raise it again with false once the window
 * has passed. PowerEfficiency and TryConsumePower only compare m_poweredUntil with the elapsed
 * game time, so no power amount is ever stored or drawn down. m_poweredUntil is saved as ticks
 * and, when the entity is added to the scene, the exhaustion callback is scheduled again for the
 * time still left.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Medieval.Definitions.Crafting;
using Medieval.Definitions.Tools;
using Medieval.Entities.Components.Crafting;
using Medieval.Entities.Components.Crafting.Recipes;
using Medieval.Inventory;
using Sandbox.Game.World;
using VRage;
using VRage.Components;
using VRage.Definitions.Inventory;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using Sandbox.ObjectBuilders.Definitions.Equipment;

namespace Medieval.Entities.Components.Crafting.Power
{
	/// <summary>
	/// Tool behavior that will supply crafting power when activated.
	/// </summary>
	[MyObjectBuilderDefinition]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_PhysicalPowerToolBehaviorDefinition : MyObjectBuilder_ToolBehaviorDefinition
	{
	}

	/// <inheritdoc />
	[MyComponent(typeof(MyObjectBuilder_PhysicalPowerProviderComponent))]
	public class MyPhysicalPowerProviderComponent : MyMultiComponent, IPowerProvider
	{
		/*===============================================================================================================
		 * Instance Fields
		 *==============================================================================================================*/

		private MyPhysicalPowerProviderComponentDefinition m_definition;
		/// <summary>
		/// Absolute session game time at which the current power window ends; zero until the first
		/// swing or a load.
		/// </summary>
		private TimeSpan m_poweredUntil;

		/*===============================================================================================================
		 * MyMultiComponent Members
		 *==============================================================================================================*/

		/// <inheritdoc />
		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			// AcceptsItem and ReceiveSwing read ToolMapping from this definition, so Init must run
			// before either of them.
			m_definition = definition as MyPhysicalPowerProviderComponentDefinition;
		}

		/// <inheritdoc />
		public override void OnAddedToScene()
		{
			base.OnAddedToScene();
			// Only m_poweredUntil is serialized, so the exhaustion callback is rebuilt here from
			// the time left. For example, a window ending at 50 s with 42 s elapsed gives an 8 s
			// delay; a window already past schedules nothing.
			if (m_poweredUntil > MySession.Static.ElapsedGameTime)
			{
				TimeSpan delay = m_poweredUntil - MySession.Static.ElapsedGameTime;
				AddScheduledCallback(HandlePowerExhausted, delay);
			}
		}

		/// <inheritdoc />
		public override bool IsSerialized => true;

		/// <inheritdoc />
		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);
			var obj = builder as MyObjectBuilder_PhysicalPowerProviderComponent;
			// A missing value loads as zero ticks, which is never later than the elapsed time, so
			// OnAddedToScene schedules nothing.
			m_poweredUntil = TimeSpan.FromTicks(obj.PoweredUntil ?? 0);
		}

		/// <inheritdoc />
		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			MyObjectBuilder_EntityComponent builder = base.Serialize(copy);
			var obj = builder as MyObjectBuilder_PhysicalPowerProviderComponent;
			// Stored as raw TimeSpan ticks to match TimeSpan.FromTicks in Deserialize.
			obj.PoweredUntil = m_poweredUntil.Ticks;
			return builder;
		}

		/*===============================================================================================================
		 * IPowerProvider Members
		 *==============================================================================================================*/
		///<inheritdoc />
		public float PowerEfficiency => m_poweredUntil < MySession.Static.ElapsedGameTime ? 0f : 1f;

		/// <inheritdoc />
		public string PowerProviderName => MyTexts.GetString(MyMedievalTexts.CraftingScreen_PowerProvider_Physical);

		/// <inheritdoc />
		public IEnumerable<MyInventoryBase> AdditionalInventories
		{
			get
			{
				// No extra inventories are offered.
				yield break;
			}
		}

		/// <inheritdoc />
		public event PowerStateChangedDelegate OnPowerChanged;

		/// <inheritdoc />
		public TimeSpan ComputePotentialPower(TimeSpan startTime, TimeSpan endTime)
		{
			// Reports zero for any range.
			return TimeSpan.FromTicks(0);
		}

		/// <inheritdoc />
		public TimeSpan ConsumePotentialPower(TimeSpan consumedTime)
		{
			// Reports the whole request as consumed and changes no state.
			return consumedTime;
		}

		/// <inheritdoc />
		public void ReturnPower(TimeSpan amount)
		{
		}

		/// <inheritdoc />
		public bool TryConsumePower(TimeSpan amount)
		{
			// The amount is ignored. The result is true only while elapsed game time is strictly
			// before m_poweredUntil.
			return (m_poweredUntil > MySession.Static.ElapsedGameTime);
		}

		/// <inheritdoc />
		public bool AcceptsItem(MyDefinitionId definitionId)
		{
			// True only for tool behavior ids listed in the definition.
			return m_definition.ToolMapping.ContainsKey(definitionId);
		}

		/// <inheritdoc />
		public void ReceiveSwing(MyDefinitionId definitionId)
		{
			TimeSpan poweredDuration;
			// A swing from an unmapped tool leaves the current window as it is.
			if (!m_definition.ToolMapping.TryGetValue(definitionId, out poweredDuration))
				return;
			// Each swing replaces the window rather than adding to it: with 5 s mapped, swings at
			// 10 s and 12 s end power at 17 s, not 20 s.
			m_poweredUntil = MySession.Static.ElapsedGameTime + poweredDuration;
			// A zero duration still resets the window to now but reports false.
			OnPowerChanged?.Invoke(this, poweredDuration.TotalMilliseconds > 0);
			// The extra 16 ms lets elapsed time pass m_poweredUntil, so PowerEfficiency already
			// reads 0 when listeners are told power ended.
			AddScheduledCallback(HandlePowerExhausted, poweredDuration + TimeSpan.FromMilliseconds(16));
		}

		/// <summary>
		/// Handle <see cref="MyPhysicalPowerProviderComponent" /> timer power exhaution callback.
		/// </summary>
		[Update(false)]
		private void HandlePowerExhausted(long deltaFrames)
		{
			OnPowerChanged?.Invoke(this, false);
		}
	}
}
