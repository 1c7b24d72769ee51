using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.Entities.Components.AI
{
	/// <summary>
	/// Defines all of the fixed properties for an AI.
	/// </summary>
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_BaseAIBehaviorDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		/// <summary>
		/// How far away an AI will be able to detect visual cues from.
		/// </summary>
		public float? SightRange;

		/// <summary>
		/// How close does a player need to be to an AI to hear their sounds.
		/// </summary>
		public float? HearingRange;

		/// <summary>
		/// The pathfinding layer to be used when this AI moves around.
		/// </summary>
		public SerializableDefinitionId? PathfindingLayerId;

		/// <summary>
		/// How wide the field of view is for this AI in Dot Product with a radius of 1.
		/// </summary>
		public float? VisionCone;
	}
}
