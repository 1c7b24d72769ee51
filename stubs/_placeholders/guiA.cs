// Placeholders of part "guiA" for types owned by other parts; the lead deletes this folder.
namespace VRage
{
    public interface IMyAsyncResult { }
}
