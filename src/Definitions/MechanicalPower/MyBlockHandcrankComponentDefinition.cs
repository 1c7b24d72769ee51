/*
 * Defines a handcrank as a mechanical power source block component, with an object builder and a
 * definition that add nothing of their own. All settings such as friction, maximum power output
 * and rotation come through the mechanical source base classes.
 */
using Medieval.ObjectBuilders.Definitions.MechanicalPower;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;

namespace Medieval.Definitions.MechanicalPower
{
	#region MyObjectBuilder_BlockHandcrankComponentDefinition
	/// <summary>
	/// Serialized with the same fields as the mechanical source component builder, since it
	/// declares none of its own.
	/// </summary>
	[MyObjectBuilderDefinition]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_BlockHandcrankComponentDefinition : MyObjectBuilder_MechanicalSourceComponentDefinition
	{

	}
	#endregion

	#region MyBlockHandcrankComponentDefinition
	[MyDefinitionType(typeof(MyObjectBuilder_BlockHandcrankComponentDefinition))]
	public class MyBlockHandcrankComponentDefinition : MyMechanicalSourceComponentDefinition
	{
		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var handcrankBuilder = (MyObjectBuilder_BlockHandcrankComponentDefinition)builder;
		}
	}
	#endregion
}
