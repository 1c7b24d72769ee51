// Stand-in for the engine's VRage.Serialization: marks a member whose items are serialised with their dynamic type.
using System;

namespace VRage.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class DynamicItemAttribute : Attribute
    {
        public readonly bool AllowNull;

        public DynamicItemAttribute(bool allowNull = false) { AllowNull = allowNull; }
    }
}
