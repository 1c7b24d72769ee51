// Stand-in for the engine's Sandbox.Game.Entities: a floating object, an entity that holds one item lying in the world.
using VRage.Game.Entity;

namespace Sandbox.Game.Entities
{
    public class MyFloatingObject : MyEntity
    {
        public MyInventoryItem Item { get; set; }
    }
}
