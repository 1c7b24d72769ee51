// Placeholders of part "guiB" for types owned by other parts; the lead deletes this folder.
using VRageMath;

namespace VRageRender
{
    public enum LineObjectUvLayout { Repeated }
}

namespace VRageRender.Messages
{

}
