/*
 * Declares the group type that links small-to-large grid components, flagged connectable,
 * breakable and able to hold small grid nodes; merge and split only defer to the base class.
 */
using Medieval.ObjectBuilders.Components.Grid;
using System;
using VRage.Scene;

namespace Medieval.Entities.Components.Grid
{
    [MyGroup(typeof(MyObjectBuilder_SmallToLargeGroup), true,
        Flags = GroupFlags.Connectable | GroupFlags.Breakable | GroupFlags.CanHaveSmallGridNodes)]
    public class MySmallToLargeGroup : MyComponentGroup<MyGridSmallLargeComponent>
    {
        protected override void OnMerge(MyGroup mergeFrom)
        {
            base.OnMerge(mergeFrom);
        }

        protected override void OnSplit(MyGroup split)
        {
            base.OnSplit(split);
        }
    }
}
