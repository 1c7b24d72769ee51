using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.Entities.Components.Crafting.Power
{
	/// <inheritdoc />
	[MyObjectBuilderDefinition]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_PhysicalPowerProviderComponentDefinition : MyObjectBuilder_MultiComponentDefinition
	{
		/// <summary>
		/// Entries mapping a tool behavior to the amount of power awarded.
		/// </summary>
		[XmlElement("Tool")]
		public ToolEntry[] ToolEntries;

		/// <summary>
		/// <see cref="ToolEntries"/> value.
		/// </summary>
		public struct ToolEntry
		{
			/// <summary>
			/// <see cref="MyDefinitionId"/> of a tool behavior definition to trigger the power supply.
			/// </summary>
			public SerializableDefinitionId? ToolId;

			/// <summary>
			/// Amount of power that this tool will award.
			/// </summary>
			public TimeDefinition? SuppliedPower;
		}
	}
}
