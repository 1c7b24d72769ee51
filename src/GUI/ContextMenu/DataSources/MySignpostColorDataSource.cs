/*
 * Edits a signpost's font colour through the three colour channels, keeping saturation and value
 * shifted to -1..1 so the controls read -100..100, and writes each edit back as a cloned font.
 */
using Medieval.Entities.Components;
using VRage.Utils;
using VRageMath;


namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MySignpostColorDataSource : MyColorDataSource
    {
        private readonly Color m_originalColor;
        private MySignpostComponent m_sign;

        public MySignpostColorDataSource(MySignpostComponent sign) 
            :   base((Vector3)((sign.Font != null) ? sign.Font.Color : Color.White))
        {
            m_sign = sign;

            m_originalColor = (sign.Font != null) ? sign.Font.Color : Color.White;

            Vector3 hsv = m_originalColor.ColorToHSV();
            SetData(0, hsv.X * 360);
            // Saturation and value are spread to -100..100, e.g. 0.25 becomes -50 and is stored as
            // -0.5.
            SetData(1, hsv.Y * 200 - 100);
            SetData(2, hsv.Z * 200 - 100);
        }

        public override void SetData(int index, float value)
        {
            base.SetData(index, value);

            // Maps the stored channels back to HSV in 0..1, e.g. a stored Y of -0.5 gives (-0.5 +
            // 1) * 0.5 = 0.25.
            Vector3 hsvcolor = (m_color + new Vector3(0, 1, 1)) * new Vector3(1.0f, 0.5f, 0.5f );

            // A sign without a font has no colour to update.
            if (m_sign.Font != null)
                m_sign.Font = m_sign.Font.Clone(null, null, hsvcolor.HSVtoColor(), null);
        }

        public override void Close()
        {
            m_sign = null;
        }


        public void ResetColor()
        {
            // Restores the font first, then re-derives the three channels, and each of those
            // writes re-applies the font.
            m_sign.Font = m_sign.Font.Clone(null, null, m_originalColor, null);

            Vector3 hsv = m_originalColor.ColorToHSV();
            SetData(0, hsv.X * 360);
            SetData(1, hsv.Y * 200 - 100);
            SetData(2, hsv.Z * 200 - 100);
        }
    }
}
