// Stand-in for the engine's Sandbox: the config that the game class exposes.
namespace Sandbox
{
    public partial class MySandboxGame
    {
        public static MyConfig Config { get; set; }
    }
}
