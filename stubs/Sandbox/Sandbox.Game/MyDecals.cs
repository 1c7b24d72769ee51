// Stand-in for the engine's Sandbox.Game: MyDecals, which places no decals.
using System;
using VRage.Game.Entity;
using VRage.Utils;
using VRageRender;

namespace Sandbox.Game
{
    public interface IMyDecalHandler
    {
        uint? AddDecal(ref MyDecalRenderInfo renderInfo);
    }

    public static class MyDecals
    {
        /// <summary>
        /// The callback gets null here, where the engine passes a decal handler.
        /// </summary>
        public static uint? HandleAddDecal(MyStringHash decalType, Func<IMyDecalHandler, uint?> addDecal) => addDecal?.Invoke(null);

        public static void HandleAddDecal(MyEntity entity, MyHitInfo hitInfo, MyStringHash? material = null, object customData = null, float damage = -1f) { }

        public static void RemoveDecal(uint decalId) { }
    }
}
