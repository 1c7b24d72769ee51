// Stand-in for the engine's VRage.ObjectBuilders: the saved entity (its ids remapped with its components'; morphed into another container with the state of that container's components) and its component container (the components' states, and the container definition's components that had left the entity).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Scene;

namespace VRage.ObjectBuilders
{
    public enum MyPersistentEntityFlags2
    {
        None = 0,
        Enabled = 2,
        CastShadows = 4,
        InScene = 16,
    }

    public class MyObjectBuilder_EntityBase : MyObjectBuilder_Base, IMyRemappable
    {
        public long EntityId;
        public string Name;
        public MyPersistentEntityFlags2 PersistentFlags;
        public MyPositionAndOrientation? PositionAndOrientation;
        public SerializableDefinitionId? EntityDefinitionId;
        public MyObjectBuilder_ComponentContainer ComponentContainer;

        [XmlIgnore]
        public MyDefinitionId? DefinitionId => EntityDefinitionId.HasValue ? (MyDefinitionId?)EntityDefinitionId.Value : null;

        public MyDefinitionId GetId() => new MyDefinitionId(TypeId, SubtypeId);

        // The entity's id, and the ids that its components' builders keep.
        public virtual void Remap(MyRemapperEditable remapper)
        {
            EntityId = remapper.RemapEntityId(EntityId);
            foreach (var component in ComponentContainer?.Components ?? new List<MyObjectBuilder_EntityComponent>())
                (component as IMyRemappable)?.Remap(remapper);
        }

        public static MyObjectBuilder_EntityBase MorphContainer(MyObjectBuilder_EntityBase source, MyContainerDefinition container)
        {
            var result = (MyObjectBuilder_EntityBase)source.Clone();
            if (container != null)
            {
                result.EntityDefinitionId = container.Id;
                // It keeps the state of the components that its new container has.
                result.ComponentContainer?.Components.RemoveAll(component => !container.Components.Exists(entry => entry.Type == component.GetType()));
            }
            return result;
        }
    }

    public class MyObjectBuilder_ComponentContainer : MyObjectBuilder_Base
    {
        [XmlArrayItem("Component")]
        public List<MyObjectBuilder_EntityComponent> Components = new List<MyObjectBuilder_EntityComponent>();

        // The components of the entity's container definition that had left it when it was saved (their builder type and subtype).
        [XmlArrayItem("Component")]
        public List<SerializableDefinitionId> Removed;

        public T GetComponent<T>() where T : MyObjectBuilder_EntityComponent => Components.OfType<T>().FirstOrDefault();

        public void AddComponent(MyObjectBuilder_EntityComponent component) => Components.Add(component);
    }
}
