// Types whose users import no namespace in common: some import only VRage.Session or VRage.Game, others only
// Sandbox.Game.World (which has the game's view of the session) or neither; these aliases name the one type they mean.
global using MySession = VRage.Session.MySession;
global using MyObjectBuilder_SessionComponent = VRage.Game.MyObjectBuilder_SessionComponent;
global using MyIdentities = Sandbox.Game.Players.MyIdentities;
