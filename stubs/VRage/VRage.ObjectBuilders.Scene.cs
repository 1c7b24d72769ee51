// Stand-in for the engine's VRage.ObjectBuilders.Scene: the saved scene with its entities and groups (their entities and edges; constraint groups with their constraints).
using System.Collections.Generic;
using VRage;
using VRage.ObjectBuilders;

namespace VRage.ObjectBuilders.Scene
{
    public class MyObjectBuilder_Group : MyObjectBuilder_Base
    {
        public ulong Id;
        // Its entities (with the component of each that is its node) and the edges linking them.
        public List<SerializableDefinitionId> Components;
        public List<ulong> Entities;
        public List<SerializableEdge> Edges;
    }

    public class MyObjectBuilder_PhysicsConstraintGroup : MyObjectBuilder_Group
    {
        public List<VRage.ObjectBuilders.Components.Physics.MyObjectBuilder_Constraint> Constraints = new List<VRage.ObjectBuilders.Components.Physics.MyObjectBuilder_Constraint>();
    }

    public class MyObjectBuilder_Scene : MyObjectBuilder_Base
    {
        public List<MyObjectBuilder_EntityBase> Entities = new List<MyObjectBuilder_EntityBase>();
        public List<MyObjectBuilder_Group> Groups = new List<MyObjectBuilder_Group>();
        public SerializableBoundingBoxD BoundingBox;
        public SerializableBoundingSphereD BoundingSphere;

        public void Clear()
        {
            Entities.Clear();
            Groups.Clear();
        }
    }

    // An edge between two entities of a saved group, by their ids.
    public struct SerializableEdge
    {
        public ulong From;
        public ulong To;

        public SerializableEdge(ulong from, ulong to)
        {
            From = from;
            To = to;
        }
    }
}
