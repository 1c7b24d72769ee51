/*
 * Edits the color of one banner layer through an HSV color data source, pushing every change to
 * the banner locally and allowing a revert. The constructor stores the layer's starting color,
 * converted to HSV, as both the current value and the reset value. SetData and ResetColor then
 * fetch the banner again and apply GetColor to the layer.
 */
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Definitions;
using VRage.Collections;
using VRageMath;
using Color = VRageMath.Color;

namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MyPatternColorDataSource : MyColorDataSource
    {
        MyBannerComponent m_bannerComp;
        MyBannerComponent.Banner m_banner;

        long m_bannerId;
        int m_layer;

        private Vector3 m_oldColor;

        private static readonly Vector3 VectorAdd = new Vector3(0, 1, 1);
        private static readonly Vector3 VectorMult = new Vector3(1, .5, .5);

        public MyPatternColorDataSource(MyBannerComponent bannerComp, long bannerId, int layer)
        {
            m_bannerComp = bannerComp;
            if (m_bannerComp == null)
                return;

            m_bannerId = bannerId;
            m_banner = TryGetBanner();

            // Layer 0 stands for the banner background, whose color is read from BackgroundColor
            // below.
            m_layer = MathHelper.Clamp(layer, 0, MyBannerComponent.LAYER_NUMBER);

            if (m_banner != null)
            {
                m_oldColor = m_layer == 0 ? m_banner.BackgroundColor.ColorToHSVDX11() : m_banner.GetLayer(m_layer).Color.ColorToHSVDX11();
                m_color = m_oldColor;
            }
        }

        public override void SetData(int index, float value)
        {
            base.SetData(index, value);

            m_banner = TryGetBanner();
            if (m_banner != null)
            {
                m_banner.ChangeLayerColor_Local(m_layer, GetColor());
            }
        }

        public void ResetColor()
        {
            m_color = m_oldColor;

            m_banner = TryGetBanner();
            if (m_banner != null)
            {
                m_banner.ChangeLayerColor_Local(m_layer, GetColor());
            }
        }

        public Color GetColor()
        {
            // Shifts and halves saturation and value before conversion to RGB: a stored (h, 0, 0)
            // becomes (h, 0.5, 0.5) and (h, 1, 1) stays (h, 1, 1).
            return ((m_color + VectorAdd) * VectorMult).HSVtoColor();
        }

        MyBannerComponent.Banner TryGetBanner()
        {
            if (m_bannerComp == null)
            {
                return null;
            }
            m_banner = m_bannerComp.TryGetOrCreateBanner(m_bannerId);
            return m_banner;
        }
    }
}
