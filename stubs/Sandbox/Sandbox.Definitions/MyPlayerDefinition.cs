// Stand-in for the engine's Sandbox.Definitions: a player shown among searchable definitions, its id the player's type and name.
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions
{
    public class MyPlayerDefinition : MyVisualDefinitionBase
    {
        public ulong SteamId { get; }
        public long? IdentityId { get; }
        public string Name { get; }

        public MyPlayerDefinition(ulong steamId, long? identityId, string name)
        {
            SteamId = steamId;
            IdentityId = identityId;
            Name = name;
            Id = new MyDefinitionId(typeof(MyObjectBuilder_Player), name);
            DisplayNameText = name;
        }
    }
}
