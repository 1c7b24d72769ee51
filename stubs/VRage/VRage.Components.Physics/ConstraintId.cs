// Stand-in for the engine's VRage.Components.Physics: the id of a constraint.
namespace VRage.Components.Physics
{
    public struct ConstraintId
    {
        public long Value;

        public ConstraintId(long value) { Value = value; }
    }
}
