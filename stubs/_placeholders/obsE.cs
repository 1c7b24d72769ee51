// Placeholders of part "obsE" for engine types owned by other parts; the lead deletes this folder.
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace VRage.ObjectBuilders.Scene
{
  public struct SerializableEdge { }
}

namespace VRage.ObjectBuilders.Components.Physics
{
  public class MyObjectBuilder_Constraint : MyObjectBuilder_Base { }
  public class MyObjectBuilder_ConstraintAttachmentComponent : MyObjectBuilder_EntityComponent { }
}

namespace VRage.Scene
{
  public class MyRemapperEditable { public class State { } }
  public struct ObjectId<TContainer, TObject, TKey> { public ObjectId(TKey key) { } }
}

namespace VRage.Session
{
}

namespace VRage.Game.Components
{
  public struct EntityComponentId { }
}

namespace VRage.Serialization
{
  public class SerializableDictionary<TKey, TValue> { public Dictionary<TKey, TValue> Dictionary = new Dictionary<TKey, TValue>(); }
}

namespace Sandbox.Game.Players
{
}
