// Stand-in for the engine's VRage.Game.Entity.EntityComponents: the ownership component (an owner identity and a share mode kept as set).
using System;
using VRage.Game;
using VRage.Game.Components;

namespace VRage.Game.Entity.EntityComponents
{
    public class MyEntityOwnershipComponent : MyEntityComponent
    {
    }
}
