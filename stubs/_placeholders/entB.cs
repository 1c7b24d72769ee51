// Placeholders of part "entB" for types owned by other parts; the lead deletes this folder.
using System;
using System.Collections.Generic;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Utils;
using VRageMath;

namespace VRage.Game.Components
{
    public abstract class MyEntityComponent
    {
        public MyEntity Entity { get; set; }
        public MyEntityComponentContainer Container { get; set; }
        public virtual bool IsSerialized => false;
        public event Action<MyEntityComponent> BeforeRemovedFromContainer;
        public virtual void Init(MyEntityComponentDefinition definition) { }
        public virtual void OnAddedToContainer() { }
        public virtual void OnBeforeRemovedFromContainer() { }
        public virtual void OnAddedToScene() { }
        public virtual void OnRemovedFromScene() { }
        public virtual MyObjectBuilder_EntityComponent Serialize(bool copy = false) => null;
        public virtual void Deserialize(MyObjectBuilder_EntityComponent builder) { }
    }

    public abstract class MyMultiComponent : MyEntityComponent
    {
        public MyStringHash SubtypeId { get; set; }
    }

    public class MyEntityComponentContainer
    {
        public MyEntity Entity;
        public T Get<T>() where T : MyEntityComponent => default;
        public T Get<T>(MyStringHash subtype) where T : MyEntityComponent => default;
        public IEnumerable<T> GetComponents<T>() where T : MyEntityComponent { yield break; }
        public void Add(MyEntityComponent component) { }
    }

    public class MyPositionComponentBase
    {
        public MatrixD WorldMatrix;
        public Vector3D GetPosition() => WorldMatrix.Translation;
    }
}

namespace VRage.Game.Entity
{
    public class MyEntity
    {
        public long EntityId;
        public VRage.Game.Components.MyEntityComponentContainer Components;
        public VRage.Game.Components.MyPositionComponentBase PositionComp;
        public MyDefinitionId DefinitionId;
        public T Get<T>() where T : VRage.Game.Components.MyEntityComponent => default;
    }
}
