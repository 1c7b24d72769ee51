/*
 * Context-menu condition that passes when the local character owns the claimed area in a
 * claim-block menu, or belongs to the owner's faction. It finds the owner the same way as the
 * claim-block owner condition: from the context's area id, via the ownership component of the
 * planet closest to the local character. If the local player is not the owner, it checks the
 * owner's faction membership.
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
    [MyContextMenuConditionType(typeof(MyObjectBuilder_IsHouseMemberOfOwnerCondition), isLocal: true)]
    public class MyIsHouseMemberOfOwnerCondition : MyContextMenuCondition
    {
        public override bool IsValid()
        {
            MyClaimBlockInteractionContext context = m_parent.Menu.Context as MyClaimBlockInteractionContext;
            if (context == null)
                return false;

            MyPlanet closestPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(MySession.Static.LocalCharacter.WorldMatrix.Translation);
            // With no nearby planet, or no ownership component on it, the condition passes because
            // there is no owner to compare against.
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

            long playerId = identity.Id;

            // The owner passes directly, without a faction lookup.
            if (areaOwner == playerId)
                return true;

            // The faction is looked up from the area owner's id, not the local player's. An owner
            // with no faction makes every other player fail.
            MyFaction faction = MyFactionManager.GetPlayerFaction(areaOwner);
            if (faction == null)
                return false;

            return faction.IsMember(playerId);
        }
    }
}
