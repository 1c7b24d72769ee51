/*
 * A respawn location whose access rules live in a MyAccessPermissionHelper, created with the
 * location itself as owner info. Only identities the helper grants permission may respawn here,
 * and the rules round-trip through the builder's Access field.
 */
using Medieval.ObjectBuilders.Session;

namespace Medieval.Entities.Components
{
    [MyRespawnLocationType(typeof(MyObjectBuilder_ClaimedAreaRespawnLocation))]
    public class MyClaimedAreaRespawnLocation : MyOwnedRespawnLocation
    {
        public MyAccessPermissionHelper Helper { get; }

        public MyClaimedAreaRespawnLocation()
        {
            Helper = new MyAccessPermissionHelper(this);
        }

        public override bool IsValidForIdentity(long identityId) => Helper.HasPermission(identityId);

        protected override void Serialize(MyObjectBuilder_RespawnLocation builder)
        {
            base.Serialize(builder);
            ((MyObjectBuilder_ClaimedAreaRespawnLocation)builder).Access = Helper.Serialize();
        }

        public override void Deserialize(MyObjectBuilder_RespawnLocation builder)
        {
            base.Deserialize(builder);
            var access = ((MyObjectBuilder_ClaimedAreaRespawnLocation)builder).Access;
            // A builder without access data leaves the helper's current rules unchanged.
            if (access != null)
                Helper.Deserialize(access, this);
        }
    }
}
