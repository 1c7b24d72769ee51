// Placeholders of part "entA" for types owned by other parts; the lead deletes this folder.
namespace VRage.Scene
{
    public interface IMyObjectIdentifier { }
}

namespace VRage.Session
{
    public abstract class MySessionComponent { }
}
