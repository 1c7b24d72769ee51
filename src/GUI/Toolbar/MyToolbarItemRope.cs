/*
 * Binds a rope object builder to a toolbar item type whose Update always reports failure.
 */
using Sandbox.Game.Screens.Helpers;
using System;
using VRage.Game;

namespace Medieval.GUI.Toolbar
{
    [MyToolbarItemDescriptor(typeof(MyObjectBuilder_ToolbarItemRope))]
    [Obsolete("It is here only due to compatibility reasons. Do not use it. Mechanic for rope is now in MyRopeItemBehavior.")]
    public class MyToolbarItemRope : MyToolbarItemDefinition
    {
        /// <summary>
        /// It adds no Activate of its own.
        /// </summary>
        public override MyToolbarItem.UpdateResult Update(MyToolbar toolbar)
        {
            return MyToolbarItem.UpdateResult.Failed;
        }
    }
}
