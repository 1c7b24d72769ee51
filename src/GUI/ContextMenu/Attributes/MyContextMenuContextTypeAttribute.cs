/*
 * Tags a context menu context class with its object builder type, passing both arguments to
 * MyFactoryTagAttribute.
 */
using System;
using VRage.Game.Common;

namespace Medieval.GUI.ContextMenu.Attributes
{
    public class MyContextMenuContextTypeAttribute : MyFactoryTagAttribute
    {
        public MyContextMenuContextTypeAttribute(Type objectBuilderType, bool isLocal = true) : base(objectBuilderType, isLocal)
        {
        }
    }
}
