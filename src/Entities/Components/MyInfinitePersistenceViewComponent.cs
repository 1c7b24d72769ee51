/*
 * Entity component that holds the InflateLength and RemoveOnSleep settings and has no behaviour of
 * its own.
 */
using VRage.Game.Components;

namespace Medieval.Entities.Components
{
    public class MyInfinitePersistenceViewComponent : MyEntityComponent
    {
        public float InflateLength;
        public bool RemoveOnSleep;
    }
}
