// Stand-in for the engine's VRage.Replication: the marker of classes replicated to clients (nothing is replicated).
using System;

namespace VRage.Replication
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ReplicableAttribute : Attribute { }
}
