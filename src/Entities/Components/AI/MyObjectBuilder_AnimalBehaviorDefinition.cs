using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.Entities.Components.AI
{
	/// <summary>
	/// Provides the settings for the animal behavior.
	/// </summary>
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_AnimalBehaviorDefinition : MyObjectBuilder_BaseAIBehaviorDefinition
	{
		/// <summary>
		/// The hunger threshold for the animal to seek out for food.
		/// </summary>
		public float? HungerThreshold;

		/// <summary>
		/// The satisfactory threshold for when the animal is hungry sated.
		/// </summary>
		public float? SatedThreshold;
	}
}
