/*
 * Definition for the physical power tool behavior; adds no settings to the base tool definition.
 */
using Sandbox.Definitions.Equipment;
using VRage.Game.Definitions;

namespace Medieval.Entities.Components.Crafting.Power
{
	[MyDefinitionType(typeof(MyObjectBuilder_PhysicalPowerToolBehaviorDefinition), null)]
	public class MyPhysicalPowerToolBehaviorDefinition : MyToolBehaviorDefinition
	{
	}
}
