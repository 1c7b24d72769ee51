/*
 * Read-only view of a breakable constraint: its definition, current tension, remaining time, state
 * and break ratio, plus an event raised with the constraint and its tension state.
 */
using System;
using VRage.Components.Physics;
using Medieval.Definitions.Physics;
using Medieval.GameSystems;
using VRage.Entity.Block;
using VRage.Utils;

namespace Medieval.Entities.Components.Mechanical;

public enum TensionState
{
    Loose,
    Tensioned,
    Broken,
}

public interface IMyBreakableConstraint
{
    MyBreakableConstraintDefinition Definition { get; }

    float Tension { get; }
    TimeSpan RemainingTime { get; }
    TensionState State { get; }

    float BreakRatio { get; }

    event Action<MyConstraint, TensionState> TensionStateChange;
}
