// Stand-in for the engine's VRage.Game: the package a definition came from (the base game's), and MyModContext, a mod's package (also the base game's context for presets).
namespace VRage.Game
{
    public class MyPackage
    {
        public static readonly MyPackage BaseGame = new MyPackage { Id = "BaseGame", Name = "BaseGame", IsMain = true };

        public string Id;
        public string Name;
        public bool IsMain;
    }

    public class MyModContext : MyPackage
    {
        public static readonly new MyModContext BaseGame = new MyModContext { Id = "BaseGame", Name = "BaseGame", IsMain = true };

        public int Index;
        public VRage.GameServices.MyWorkshopItem WorkshopItem;
    }
}
