/*
 * Identifies who started a crafting action, either a player identity or an entity, and converts
 * implicitly from MyIdentity or EntityId so either can be passed wherever a CraftingAuthor is
 * expected.
 */
using Sandbox.Game.Players;
using VRage.Scene;

namespace Medieval
{
    public struct CraftingAuthor
    {
        public enum AuthorType
        {
            Identity,
            EntityId
        }

        public AuthorType Type;
        public long Id;

        public CraftingAuthor(AuthorType type, long id)
        {
            Type = type;
            Id = id;
        }

        public static implicit operator CraftingAuthor(MyIdentity identity) => new CraftingAuthor(AuthorType.Identity, identity.Id);

        /// <summary>
        /// The entity id's unsigned value is cast to long, so values above long.MaxValue become
        /// negative.
        /// </summary>
        public static implicit operator CraftingAuthor(EntityId entityId) => new CraftingAuthor(AuthorType.EntityId, (long)entityId.Value);

        public override string ToString() => $"{Type} {Id}";
    }
}
