// Stand-in for the engine's Sandbox.Game.Entities: an inventory bag dropped in the world, an entity like any other.
using VRage.Game.Entity;

namespace Sandbox.Game.Entities
{
    public class MyInventoryBagEntity : MyEntity
    {
    }
}
