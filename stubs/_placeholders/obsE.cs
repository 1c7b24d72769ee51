// Placeholders of part "obsE" for engine types owned by other parts; the lead deletes this folder.
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace VRage.Game
{
  public class MyObjectBuilder_CubeBlock : MyObjectBuilder_Base
  {
    public struct MySubBlockId { public string SubGridName; public long SubGridId; }
  }
}

namespace VRage.ObjectBuilders.Scene
{
  public struct SerializableEdge { }
}

namespace VRage.ObjectBuilders.Components.Physics
{
}

namespace VRage.Scene
{
}

namespace VRage.Session
{
}

namespace VRage.Game.Components
{
}

namespace VRage.Serialization
{
  public class SerializableDictionary<TKey, TValue> { public Dictionary<TKey, TValue> Dictionary = new Dictionary<TKey, TValue>(); }
}

namespace Sandbox.Game.Players
{
}
