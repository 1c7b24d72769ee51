// Stand-in for the engine's VRage.Replication: the marker of classes replicated to clients and the lookup of an object's replicable (nothing is replicated, none is found).
using System;

namespace VRage.Replication
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ReplicableAttribute : Attribute { }

    public abstract class MyExternalReplicable
    {
        public static MyExternalReplicable FindByObject(object obj) => null;
    }
}
