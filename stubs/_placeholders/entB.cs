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

namespace VRage.ObjectBuilders.Components
{
    public class MyObjectBuilder_ComponentContainer
    {
        public System.Collections.Generic.List<VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent> Components = new System.Collections.Generic.List<VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent>();
        public T GetComponent<T>() where T : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent => default;
    }
}

namespace VRage.Game.Models
{
    public class MyModel
    {
        public BoundingBox BoundingBox;
    }
}

namespace Havok
{
    public struct HkShape
    {
    }
}

namespace VRage.Scene
{
    public struct SceneObjectTypeId
    {
        public readonly int Value;
        public SceneObjectTypeId(int value) => Value = value;
    }

    public class MyScene
    {
    }
}

namespace VRage.ObjectBuilders
{
    public class MyObjectBuilder_EntityBase : MyObjectBuilder_Base
    {
    }
}

namespace VRage.Input.Input
{
    [System.Flags]
    public enum MyInputStateFlags
    {
        None = 0,
        ButtonPressed = 1,
        ButtonReleased = 2,
    }
}

namespace VRage.Game.Components
{
    public class MyAnimationControllerComponent : MyEntityComponent
    {
    }
}

namespace VRage.GUI.Crosshair
{
    public struct MyCrosshairIconInfo
    {
    }
}

namespace VRage.Core
{
    public interface IMyObject
    {
    }
}
