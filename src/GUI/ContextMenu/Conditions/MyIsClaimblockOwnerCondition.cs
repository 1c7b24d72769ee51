/*
 * Context-menu condition that passes when the local character's identity owns the claimed area
 * shown in a claim-block interaction menu. It reads the area id from the menu's context and finds
 * the planet closest to the local character. It then asks that planet's area-ownership component
 * who owns the area and compares the owner id to the local identity's id.
 */
using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI.Conditions;
using Sandbox.Game.Entities;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Medieval.GameSystems.Factions;
using Medieval.Entities.Components.Planet;
using Sandbox.Engine.Multiplayer;
using Sandbox.Game.Multiplayer;
using Medieval.Entities.Components;
using Medieval.GUI.ContextMenu.Contexts;

namespace Medieval.GUI.ContextMenu.Conditions
{
    [MyContextMenuConditionType(typeof(MyObjectBuilder_IsClaimblockOwnerCondition), isLocal: true)]
    public class MyIsClaimblockOwnerCondition : MyContextMenuCondition
    {
        public override bool IsValid()
        {
            MyClaimBlockInteractionContext context = m_parent.Menu.Context as MyClaimBlockInteractionContext;
            // Outside a claim-block context there is no area to check, so the condition fails.
            if (context == null)
                return false;

            MyPlanet closestPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(MySession.Static.LocalCharacter.WorldMatrix.Translation);
            // With no nearby planet, or no ownership component on it, ownership cannot be looked
            // up and the condition passes rather than fails.
            if (closestPlanet == null)
                return true;

            MyPlanetAreaOwnershipComponent ownershipComponent = null;
            closestPlanet.Components.TryGet<MyPlanetAreaOwnershipComponent>(out ownershipComponent);
            if (ownershipComponent == null)
                return true;

            long areaOwner = ownershipComponent.GetAreaOwner(context.AreaId);

            MyIdentity identity = MyIdentities.Static.GetIdentityFromEntity(MySession.Static.LocalCharacter);
            if (identity == null)
                return false;

            // Only an exact match of the area owner id and the local identity id passes. House
            // membership is not considered here.
            return areaOwner == identity.Id;
        }
    }
}
