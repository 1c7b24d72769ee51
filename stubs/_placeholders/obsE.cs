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

namespace VRage.ObjectBuilders.Components.Entity.Stats
{
  public class MyObjectBuilder_EntityEffect : MyObjectBuilder_Base { }
}

namespace VRage.ObjectBuilders.Inventory
{
  public class MyObjectBuilder_InventoryItem : MyObjectBuilder_Base { }
  public class MyObjectBuilder_HandItem : MyObjectBuilder_InventoryItem { }
  public class MyObjectBuilder_DurableItem : MyObjectBuilder_InventoryItem { }
}

namespace VRage.ObjectBuilders.Block
{
  public class MyObjectBuilder_Block : MyObjectBuilder_Base { }
}

namespace VRage.Scene
{
  public struct ObjectId<TContainer, TObject, TKey> { public ObjectId(TKey key) { } }
}

namespace VRage.Session
{
}

namespace VRage.Serialization
{
  public class SerializableDictionary<TKey, TValue> { public Dictionary<TKey, TValue> Dictionary = new Dictionary<TKey, TValue>(); }
}

namespace Sandbox.Game.Players
{
}
