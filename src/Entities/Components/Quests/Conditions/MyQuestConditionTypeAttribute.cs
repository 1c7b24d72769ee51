/*
 * Tags a quest condition class with its object builder type so the condition factory can pair
 * them.
 */
using VRage.Game.Common;
using VRage.ObjectBuilders;

namespace Medieval.Entities.Components.Quests.Conditions
{
	public class MyQuestConditionTypeAttribute : MyFactoryTagAttribute
	{
		public MyQuestConditionTypeAttribute(System.Type objectBuilderType) : base(objectBuilderType, true)
		{
		}
	}
}
