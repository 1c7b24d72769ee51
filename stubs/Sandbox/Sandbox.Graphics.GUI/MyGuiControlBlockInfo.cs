// Stand-in for the engine's Sandbox.Graphics.GUI: the block info control's style, kept as data.
using VRage.Utils;
using VRageMath;

namespace Sandbox.Graphics.GUI
{
    /// <summary>
    /// Only the nested style class is kept here; the engine's control also lays out and draws the
    /// block name, integrity bar and component list.
    /// </summary>
    public class MyGuiControlBlockInfo : MyGuiControlBase
    {
        public class MyControlBlockInfoStyle
        {
            public MyStringHash BlockNameLabelFont;
            public MyStringId ComponentsLabelText;
            public MyStringHash ComponentsLabelFont;
            public MyStringId InstalledRequiredLabelText;
            public MyStringHash InstalledRequiredLabelFont;
            public MyStringId RequiredAvailableLabelText;
            public MyStringId RequiredLabelText;
            public MyStringHash IntegrityLabelFont;
            public Vector4 IntegrityBackgroundColor;
            public Vector4 IntegrityForegroundColor;
            public Vector4 IntegrityForegroundColorOverCritical;
            public MyStringHash ComponentLineMissingFont;
            public Vector4 ComponentLineMissingColor;
            public MyStringHash ComponentLineAllMountedFont;
            public Vector4 ComponentLineAllMountedColor;
            public MyStringHash ComponentLineAllInstalledFont;
            public Vector4 ComponentLineAllInstalledColor;
            public MyStringHash ComponentLineDefaultFont;
            public Vector4 ComponentLineDefaultColor;
            public bool EnableBlockTypeLabel;
            public bool ShowAvailableComponents;
            public bool EnableBlockTypePanel;
        }
    }
}
