// Stand-in for the engine's VRage.Game: MyModContext, the package (base game or a mod) a definition came from.
namespace VRage.Game
{
    public class MyModContext
    {
        public static readonly MyModContext BaseGame = new MyModContext { Id = "BaseGame", Name = "BaseGame", IsMain = true };

        public string Id;
        public string Name;
        public bool IsMain;
        public int Index;
        public VRage.GameServices.MyWorkshopItem WorkshopItem;
    }
}
