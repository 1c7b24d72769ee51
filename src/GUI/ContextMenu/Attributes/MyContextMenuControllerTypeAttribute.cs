/*
 * Tags a context menu controller class with its object builder type, passing both arguments to
 * MyFactoryTagAttribute.
 */
using System;
using VRage.Game.Common;

namespace Medieval.GUI.ContextMenu.Attributes
{
    public class MyContextMenuControllerTypeAttribute : MyFactoryTagAttribute
    {
        public MyContextMenuControllerTypeAttribute(Type objectBuilderType, bool mainBuilder = true) : base(objectBuilderType, mainBuilder)
        {
        }
    }
}
