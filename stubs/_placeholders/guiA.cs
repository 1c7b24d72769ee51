// Placeholders of part "guiA" for types owned by other parts; the lead deletes this folder.
using VRage.Utils;

namespace VRage
{
    public static class MyTexts
    {
        public static string GetString(MyStringId id) => id.String;
    }
}

namespace VRage.Game.Input
{
    public class MyInputContext
    {
        public MyInputContext(string name) { }

        public void Pop() { }

        public struct ActionEvent { }
    }
}

namespace Sandbox.Graphics.GUI
{
    public enum GuiSounds
    {
        MouseClick,
    }
}

namespace VRage.Input
{
    public enum MyKeys
    {
        None,
    }
}

namespace VRage
{
    public class CancelToken { }
}

namespace VRage
{
    public interface IMyAsyncResult { }
}
