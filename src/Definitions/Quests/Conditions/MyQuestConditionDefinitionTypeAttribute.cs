/*
 * Attribute that tags a quest condition definition class with the object builder type it is
 * created from.
 */
using System;
using VRage.Game.Common;

namespace Medieval.Definitions.Quests.Conditions
{
	public class MyQuestConditionDefinitionTypeAttribute : MyFactoryTagAttribute
	{
		public MyQuestConditionDefinitionTypeAttribute(Type objectBuilderType) : base(objectBuilderType, true) { }
	}
}
