// Placeholders of part "guiB" for types owned by other parts; the lead deletes this folder.
using VRageMath;

namespace VRage.Utils
{
    public enum MyGuiDrawAlignEnum { HORISONTAL_LEFT_AND_VERTICAL_TOP, HORISONTAL_CENTER_AND_VERTICAL_CENTER }
}

namespace VRageRender
{
    public enum LineObjectUvLayout { Repeated }
}

namespace VRageRender.Messages
{
    public struct MyFormatPositionColor { }
}
