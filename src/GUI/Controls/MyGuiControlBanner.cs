using Sandbox.Graphics.GUI;
using VRageMath;

namespace Medieval.GUI.Controls
{
    /// <summary>
    /// Shows the banner of an identity or faction, scaled by a multiplier and optionally framed by
    /// a border of a number of pixels.
    /// </summary>
    public class MyGuiControlBanner : MyGuiControlBase
    {
        private readonly float m_scaleMultiplier;
        private long m_bannerId;
        private int m_borderSize;

        public MyGuiControlBanner(Vector2 bannerPosition, Vector2 bannerSize, long factionId, float scaleMultiplier = 1f)
            : base(bannerPosition, bannerSize)
        {
            m_bannerId = factionId;
            m_scaleMultiplier = scaleMultiplier;
        }

        public void SetBanner(long bannerId)
        {
            m_bannerId = bannerId;
        }

        public void SetBorder(int size)
        {
            m_borderSize = size;
        }
    }
}
