// Stand-in for the engine's Sandbox.Game.Entities.Character: what a character detects, the targeting component base and character hit info (plain).
using System;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRageMath;

namespace Sandbox.Game.Entities.Character
{
    public struct MyDetectedEntityProperties
    {
    }

    public abstract class MyTargetingComponentBase : MyEntityComponent
    {
    }

    public enum MyCharacterMovementState
    {
        Standing,
        Sit,
    }
}
