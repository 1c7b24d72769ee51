// Stand-in for the engine's Sandbox.Entities.Components: the equipment component, which keeps the items an entity holds in its hands.
using System;
using System.Collections.Generic;
using Sandbox.Game.Inventory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Utils;

namespace Sandbox.Entities.Components
{
    public class MyEntityEquipmentComponent : MyEntityComponent
    {
    }
}
