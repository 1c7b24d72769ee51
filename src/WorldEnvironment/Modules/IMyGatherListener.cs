/*
 * Receives gathered items as pairs of definition id and count.
 */
using System;
using System.Collections.Generic;
using VRage.Game;

namespace Medieval.WorldEnvironment.Modules
{
    public interface IMyGatherListener
    {
        void HandleGather(IEnumerable<Tuple<MyDefinitionId, int>> gatheredItems);
    }
}
