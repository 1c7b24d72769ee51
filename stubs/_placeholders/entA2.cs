// Placeholders of part "entA2" for types owned by other parts; the lead deletes this folder.
namespace VRage.Library.Collections
{
    public class BitStream
    {
        public void WriteFloat(float value) { }
        public float ReadFloat() => 0f;
    }
}

namespace VRage.Game.Entity
{
    public class MyInventoryItem
    {
    }
}
