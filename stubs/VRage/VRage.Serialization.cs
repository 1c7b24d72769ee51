// Stand-in for the engine's VRage.Serialization: markers on object builder members for the binary serialiser; the XML serialiser ignores them.
using System;

namespace VRage.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class NullableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NoSerializeAttribute : Attribute
    {
    }
}
