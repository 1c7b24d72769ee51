/*
 * Keeps the planet area upkeep components of each entity and ticks each of them every simulation
 * frame while EnableUpkeep is true. It turns resource payments into paid time using the points
 * table from the session definition. Payments go out as a static multiplayer event that runs on
 * the server, which looks the component up by entity ID through the single loaded instance. The
 * constructor sets fallback tuning values, which InitFromDefinition replaces when a
 * MyAreaUpkeepSystemDefinition is supplied. The dialog helpers build client-side confirmation and
 * amount prompts from the same time conversion.
 */
using VRage.Game.Components;
using VRage.Game.Components.Session;
using VRage.Game.Entity;
using VRage.Game;
using System;
using System.Collections.Generic;
using Medieval.Entities.Components.Planet;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Graphics.GUI;
using VRage.Network;
using VRage.Definitions.Inventory;
using Medieval.Definitions.GameSystems;
using VRage.Components;
using VRage;
using VRage.ObjectBuilders;
using ObjectBuilders.GameSystems;

namespace Medieval.GameSystems
{
	/// <summary>
	/// Area upkeep session component
	/// </summary>
	[StaticEventOwner]
	[MySessionComponentDescriptor(MyUpdateOrder.BeforeSimulation, 666, typeof(global::ObjectBuilders.GameSystems.MyObjectBuilder_AreaUpkeepSystem))]
	[MyDependency(typeof(MyAreaOwnershipSystem))]
	public class MyAreaUpkeepSystem : MySessionComponentBase
	{
		/// <summary>
		/// Set in OnLoad and cleared in OnUnload; the static event handler and the static dialog
		/// helpers read through it.
		/// </summary>
		private static MyAreaUpkeepSystem m_instance;

		/// <summary>
		/// Keyed by the owning entity's ID, so each entity has at most one component.
		/// </summary>
		private Dictionary<long, MyPlanetAreaUpkeepComponent> m_upkeepComponents;

		private int m_msPerPoint;

		// [MyDefinitionId] -> [PointsValue]
		public Dictionary<MyDefinitionId, int> PointsPerResource { get; private set; }
		public int PointsPerTimeUnit { get; private set; }
		public int TimeUnit { get; private set; }

		public int MaxPayableTimeUnits { get; private set; }
		public int MaxPayableTime => MaxPayableTimeUnits * TimeUnit;

		public bool NotifyOwner { get; private set; }
		public bool NotifyOwnersAllies { get; private set; }
		public float NotifyAtPercentage { get; private set; }
		/// <summary>
		/// With the defaults, MaxPayableTime is 4 × 3600 = 14400 and the threshold is 14400 × 0.25
		/// = 3600, truncated to int.
		/// </summary>
		public int NotifyThreshold => (int) (MaxPayableTime * NotifyAtPercentage);

		public bool EnableUpkeep = true;

		public MyAreaUpkeepSystem()
		{
			m_upkeepComponents = new Dictionary<long, MyPlanetAreaUpkeepComponent>();
			PointsPerResource = new Dictionary<MyDefinitionId, int>(MyDefinitionId.Comparer);
			PointsPerTimeUnit = 1;
			TimeUnit = 60 * 60;
			MaxPayableTimeUnits = 4;
			NotifyOwner = true;
			NotifyOwnersAllies = true;
			NotifyAtPercentage = 0.25f;
			// Must be recomputed whenever TimeUnit or PointsPerTimeUnit changes; with the defaults
			// it is 3600 / 1 = 3600. This is integer division, so PointsPerTimeUnit must be
			// nonzero and any remainder is dropped.
			m_msPerPoint = TimeUnit / PointsPerTimeUnit;
		}

		/// <inheritdoc/>
		public override void InitFromDefinition(MySessionComponentDefinition definition)
		{
			base.InitFromDefinition(definition);
			MyAreaUpkeepSystemDefinition def = definition as MyAreaUpkeepSystemDefinition;
			if ( def == null )
				return;

			// Clearing first means only resources listed in the definition keep a value; entries
			// are copied through the indexer, so a repeated key keeps its last value.
			PointsPerResource.Clear();
			PointsPerTimeUnit = def.PointsPerTimeUnit;
			TimeUnit = def.TimeUnit;
			MaxPayableTimeUnits = def.MaxPayableTimeUnits;
			NotifyOwner = def.NotifyOwner;
			NotifyOwnersAllies = def.NotifyOwnersAllies;
			NotifyAtPercentage = def.NotifyAtPercentage;
			m_msPerPoint = TimeUnit / PointsPerTimeUnit;
			
			foreach (var item in def.PointsPerResource)
			{
				PointsPerResource[item.Key] = item.Value;
			}
		}

		/// <inheritdoc/>
		protected override void OnLoad()
		{
			base.OnLoad();
			m_instance = this;
		}

		/// <inheritdoc/>
		protected override void OnUnload()
		{
			m_instance = null;
			base.OnUnload();
		}

		#region OB Stuff

		/// <inheritdoc/>
		public override void Init(MyObjectBuilder_SessionComponent sessionComponent)
		{
			base.Init(sessionComponent);
		}

		/// <inheritdoc/>
		public override MyObjectBuilder_SessionComponent GetObjectBuilder()
		{
			return base.GetObjectBuilder() as MyObjectBuilder_AreaUpkeepSystem;
		}

		#endregion

		/// <inheritdoc/>
		public override void UpdateBeforeSimulation()
		{
			base.UpdateBeforeSimulation();
			if ( !EnableUpkeep )
				return;
			
			// Registering or unregistering components from inside Update would change the
			// dictionary during this enumeration, which throws.
			foreach ( var pair in m_upkeepComponents )
				pair.Value.Update();
		}

		/// <summary>
		/// Registers an upkeep component for updating through the system
		/// </summary>
		public void RegisterUpkeepComponent(MyPlanetAreaUpkeepComponent component)
		{
			if ( component == null || component.Entity == null )
				return;
			
			// Registering again for the same entity replaces the earlier component rather than
			// adding a second one.
			m_upkeepComponents[component.Entity.EntityId] = component;
		}

		/// <summary>
		/// Unregisters an upkeep component from updating through the system
		/// </summary>
		public void UnregisterUpkeepComponent(MyPlanetAreaUpkeepComponent component)
		{
			if ( component == null || component.Entity == null )
				return;
			
			m_upkeepComponents.Remove(component.Entity.EntityId);
		}

		public void PayUpkeep(long entityId, long payerIdentityId, long areaId, MyDefinitionId id, int amount)
		{
			// The lambda only selects the handler method; the definition ID is converted to its
			// serializable form so it can be sent.
			MyMultiplayer.RaiseStaticEvent(_ => PayUpkeep_Implementation, entityId, payerIdentityId, areaId, (SerializableDefinitionId) id, amount);
		}

		[Event, Server, Reliable, Broadcast]
		private static void PayUpkeep_Implementation(
			long entityId, 
			long payerIdentityId, 
			long areaId,
			SerializableDefinitionId id,
			int amount
		)
		{
			// Zero or negative amounts are dropped before any lookup, and unknown entity IDs are
			// ignored silently.
			if ( amount <= 0 )
				return;

			if ( m_instance.m_upkeepComponents.TryGetValue(entityId, out var upkeepComp) )
			{
				upkeepComp.PayUpkeep(areaId, payerIdentityId, (MyDefinitionId) id, amount);
			}
		}
		
		public long GetExpirationTime(long entityId, long areaId)
		{
			// Returns 0 when no upkeep component is registered for the entity.
			if ( !m_instance.m_upkeepComponents.TryGetValue(entityId, out var upkeepComp) )
				return 0L;
			
			return upkeepComp.GetExpirationTime(areaId);
		}

		public int GetValue(MyDefinitionId id)
		{
			PointsPerResource.TryGetValue(id, out var value);
			// Resources missing from the table get 0, and negative configured values are clamped
			// to 0, so they buy no time.
			return Math.Max(value, 0);
		}

		public TimeSpan GetTime(MyDefinitionId id, MyFixedPoint amount)
		{
			// Example with the defaults: 5 items worth 2 points each give 5 × 2 × 3600 = 36000
			// milliseconds.
			return TimeSpan.FromMilliseconds(amount.ToIntSafe() * GetValue(id) * m_msPerPoint);
		}

		public static void ShowUpkeepPaymentDialog(MyInventoryItem item, MyFixedPoint amount, Action<bool> onConfirmed)
		{
			var itemDef = item.GetDefinition();
			var timeToPay = m_instance.GetTime(item.DefinitionId, amount);
			// The format string receives the days, hours, minutes and seconds of the computed
			// span.
			string formattedTime = String.Format(
				MyTexts.GetString(MyMedievalTexts.ContextMenu_TaxPaymentTimeFormat),
				timeToPay.Days, timeToPay.Hours, timeToPay.Minutes, timeToPay.Seconds
			);
			var message = MyTexts.GetString(MyMedievalTexts.AreaUpkeep_Confirm, amount, itemDef.DisplayNameText, formattedTime);
			// The callback gets true only when Yes is chosen, and a null callback is tolerated.
			MyMessageBox.Show(
				message,
				MyTexts.GetString(MyCommonTexts.MessageBoxCaptionPleaseConfirm),
				MyMessageBoxButtons.YesNo,
				MyMessageBoxIcon.Question,
				MyMessageBoxDefaultButton.Button1,
				result => onConfirmed?.Invoke(result == MyDialogResult.Yes)
			);
		}

		public static void ShowUpkeepAmountSelectionDialog(MyInventoryItem item, int maxAmount, Action<int> onConfirmed)
		{
			// The dialog allows values from 0 to maxAmount and starts at 0; the chosen integer
			// goes straight to onConfirmed.
			var dialog = new MyIntInputDialog(
				MyTexts.GetString(MyCommonTexts.DialogAmount_AddAmountCaption),
				0,
				maxAmount,
				0
			);
			dialog.ResultCallback += onConfirmed;
			MyGuiSandbox.AddScreen(dialog);
		}
	}
}
