/*
 * Tags a context menu condition class with its object builder type, passing both arguments to
 * MyFactoryTagAttribute.
 */
using System;
using VRage.Game.Common;

namespace Medieval.GUI.ContextMenu.Attributes
{
    public class MyContextMenuConditionTypeAttribute : MyFactoryTagAttribute
    {
        public MyContextMenuConditionTypeAttribute(Type objectBuilderType, bool isLocal = true) : base(objectBuilderType, isLocal)
        {
        }
    }
}
