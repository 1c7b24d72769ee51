/*
 * Turns the builder's tool entries into a lookup from tool behavior definition id to the power
 * duration each swing grants. The physical power provider component reads this lookup through
 * ToolMapping. An entry missing either ToolId or SuppliedPower is logged and skipped. An empty
 * result is logged but still kept.
 */
using System;
using System.Collections.Generic;
using Medieval.Entities.Components.Crafting.Power;
using VRage.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Library.Collections;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.Entities.Components.Crafting.Power
{
	/// <inheritdoc />
	[MyDefinitionType(typeof(MyObjectBuilder_PhysicalPowerProviderComponentDefinition))]
	public class MyPhysicalPowerProviderComponentDefinition : MyMultiComponentDefinition
	{
		/*===============================================================================================================
		 * Instance Fields
		 *==============================================================================================================*/

		private Dictionary<MyDefinitionId, TimeSpan> m_toolMapping = new Dictionary<MyDefinitionId, TimeSpan>();

		/*===============================================================================================================
		 * MyDefinitionBase Members
		 *==============================================================================================================*/

		/// <inheritdoc />
		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var obj = (MyObjectBuilder_PhysicalPowerProviderComponentDefinition)builder;

			// Clearing first stops a repeated Init from mixing old entries with new ones.
			m_toolMapping.Clear();
			if (obj.ToolEntries != null)
			{
				foreach (var toolEntry in obj.ToolEntries)
				{
					var capturedEntry = toolEntry;
					if (capturedEntry.ToolId.HasValue && capturedEntry.SuppliedPower.HasValue)
					{
						// The indexer overwrites, so if two entries share a ToolId, the later one
						// wins.
						m_toolMapping[(MyDefinitionId)capturedEntry.ToolId.Value] = (TimeSpan)capturedEntry.SuppliedPower.Value;
					}
					else
					{
						Log.Error($"Invalid tool entry for PhysicalPowerProviderComponent {obj.Id}");
					}
				}
			}

			// This is also reached when ToolEntries is null or every entry was invalid; the
			// component then accepts no tool.
			if (m_toolMapping.Count == 0)
			{
				Log.Error($"No tool entries specified for PhysicalPowerProviderComponent {obj.Id}");
			}
		}

		/*===============================================================================================================
		 * Type-Specific Definition
		 *==============================================================================================================*/

		/// <summary>
		/// Enumerates which tool item mappings are supported by this component.
		/// </summary>
		public IReadOnlyDictionary<MyDefinitionId, TimeSpan> ToolMapping => m_toolMapping;
	}
}
