/*
 * A single respawn location with an owner identity, which it saves and loads. It answers whether
 * another identity is the owner or belongs to the owner's faction.
 */
using Medieval.GameSystems.Factions;
using Medieval.ObjectBuilders.Session;

namespace Medieval.Entities.Components
{
    public abstract class MyOwnedRespawnLocation : MySingleRespawnLocation, MyAccessPermissionHelper.IMyOwnerInfo
    {
        public long OwnerId { get; set; }

        public bool IsOwnedByFriendlyOwner(long identityId)
        {
            if (OwnerId == identityId)
                return true;
            // Faction membership counts as friendly. If the owner has no faction, only the owner
            // itself is friendly.
            var faction = MyFactionManager.GetPlayerFaction(OwnerId);
            return faction != null && faction.IsMember(identityId);
        }

        protected override void Serialize(MyObjectBuilder_RespawnLocation builder)
        {
            base.Serialize(builder);
            ((MyObjectBuilder_OwnedRespawnLocation)builder).OwnerId = OwnerId;
        }

        public override void Deserialize(MyObjectBuilder_RespawnLocation builder)
        {
            base.Deserialize(builder);
            OwnerId = ((MyObjectBuilder_OwnedRespawnLocation)builder).OwnerId;
        }
    }
}
