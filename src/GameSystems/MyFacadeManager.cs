/*
 * Finds every item facade definition whose Tag equals the given tag. The query is lazy and runs
 * again on each enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Inventory;
using VRage.Game;
using VRage.Utils;

namespace Medieval.GameSystems
{
    public static class MyFacadeManager
    {
        public static IEnumerable<MyItemFacadeDefinition> GetFacadesByTag(MyStringHash tag)
            => MyDefinitionManager.GetOfType<MyItemFacadeDefinition>().Where(facade => facade.Tag == tag);
    }
}
