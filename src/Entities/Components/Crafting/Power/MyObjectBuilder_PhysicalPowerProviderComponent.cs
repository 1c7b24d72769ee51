using System.Linq;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.Entities.Components.Crafting.Power
{
	/// <inheritdoc />
	[MyObjectBuilderDefinition]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_PhysicalPowerProviderComponent : MyObjectBuilder_MultiComponent
	{
		/// <summary>
		/// Timestamp in ticks from session start to when the power end effect should be ended.
		/// </summary>
		public long? PoweredUntil;
	}
}
