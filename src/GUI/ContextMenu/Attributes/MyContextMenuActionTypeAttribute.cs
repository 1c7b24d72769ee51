/*
 * Tags a context menu action class with its object builder type, passing both arguments to
 * MyFactoryTagAttribute.
 */
using System;
using VRage.Game.Common;

namespace Medieval.GUI.ContextMenu.Attributes
{
    public class MyContextMenuActionTypeAttribute : MyFactoryTagAttribute
    {
        public MyContextMenuActionTypeAttribute(Type objectBuilderType, bool mainBuilder = true) : base(objectBuilderType, mainBuilder)
        {
        }
    }
}
