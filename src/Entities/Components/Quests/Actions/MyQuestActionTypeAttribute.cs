/*
 * Tags a quest action class with the object builder type it is created from, so the action factory
 * can match builders to actions.
 */
using System;
using VRage.Game.Common;

namespace Medieval.Entities.Components.Quests.Actions
{
    public class MyQuestActionTypeAttribute : MyFactoryTagAttribute
    {
        public MyQuestActionTypeAttribute(Type objectBuilderType)
            : base(objectBuilderType, true)
        {
        }
    }
}
