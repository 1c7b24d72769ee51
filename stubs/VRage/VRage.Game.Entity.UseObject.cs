// Stand-in for the engine's VRage.Game.Entity.UseObject: the use action flags.
using System;

namespace VRage.Game.Entity.UseObject
{
    [Flags]
    public enum UseActionEnum
    {
        None = 0,
        Manipulate = 1,
        OpenTerminal = 2,
        OpenInventory = 4,
        UseFinished = 8,
        Close = 16,
        PickUp = 32,
        BuildAndRepair = 64,
        Open = 128,
        Use = 256,
        Use1 = 512,
        UseInteractive = 1024,
        InteractRelease = 2048,
        InteractCancel = 4096,
        DetailedInfo = 8192,
        ForceUse = 16384,
    }
}
