/*
 * A respawn location bound to one identity. Only that identity may use it, and the binding is
 * saved and restored with the location's other data.
 */
using Medieval.ObjectBuilders.Session;

namespace Medieval.Entities.Components
{
    [MyRespawnLocationType(typeof(MyObjectBuilder_BindableRespawnLocation))]
    public class MyBindableRespawnLocation : MyOwnedRespawnLocation
    {
        public long BoundId { get; set; }

        /// <summary>
        /// A BoundId of 0 means unbound and rejects every identity, including identity 0.
        /// </summary>
        public override bool IsValidForIdentity(long identityId) => BoundId != 0 && BoundId == identityId;

        protected override void Serialize(MyObjectBuilder_RespawnLocation builder)
        {
            base.Serialize(builder);
            ((MyObjectBuilder_BindableRespawnLocation)builder).BoundId = BoundId;
        }

        public override void Deserialize(MyObjectBuilder_RespawnLocation builder)
        {
            base.Deserialize(builder);
            BoundId = ((MyObjectBuilder_BindableRespawnLocation)builder).BoundId;
        }
    }
}
