// Stand-in for the engine's Sandbox.Game.Entities.Character.Components: the character pickup and detector components (plain).
using System;
using Sandbox.Game.Entities.Character;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRageMath;

namespace Sandbox.Game.Entities.Character.Components
{
    public class MyCharacterPickupComponent : MyEntityComponent
    {
    }

    public class MyCharacterDetectorComponent : MyEntityComponent
    {
    }
}
