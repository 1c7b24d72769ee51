// Stand-in for the engine's VRage.Collections: the mark of a type's default equality comparer.
using System;

namespace VRage.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DefaultComparerAttribute : Attribute
    {
    }
}
