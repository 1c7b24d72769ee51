/*
 * Save data for area ownership: an array of claims, each giving a planet id and an area id as XML
 * attributes and the claiming entity id, with each claim written as a Claimant element.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Replication;
using VRage.Scene;
using VRage.Serialization;

#pragma warning disable 1591 // disable warning about missing XML doc
namespace Medieval.GameSystems
{
	[MyObjectBuilderDefinition]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_AreaOwnershipSystem : MyObjectBuilder_SessionComponent
	{
		public class ClaimantInfo
		{
			[XmlAttribute]
			public long PlanetId;
			[XmlAttribute]
			public long AreaId;
			public EntityId ClaimantId;
		}

		[XmlElement("Claimant")]
		public ClaimantInfo[] Claimants;
	}
}
