/*
 * Exposes a signpost's font size as a one-element float array. Edits replace the sign's font with
 * a clone that differs only in size, and ResetSize restores the size read at construction.
 */
using Medieval.Entities.Components;
using VRage.Utils;
using VRageMath;


namespace Medieval.GUI.ContextMenu.DataSources
{
    using Sandbox.Gui.Styles;
    using VRage;

    internal class MySignpostSizeDataSource : IMyArrayDataSource<float>, IMyContextMenuDataSource
    {
        private MySignpostComponent m_sign;

        private float m_size;

        public int Length { get; private set; }

        public MySignpostSizeDataSource(MySignpostComponent sign)
        {
            m_sign = sign;
            // Requires the sign to have a font; this size is what ResetSize restores.
            m_size = m_sign.Font.Size;
            Length = 1;
        }

        public float GetData(int index)
        {
            if (index == 0)
            {
                // Reads the live font size, not m_size, so it reflects every edit.
                return m_sign.Font.Size;
            }
            // Indices other than 0 read as 1, and writes to them are ignored.
            return 1f;
        }

        public void SetData(int index, float value)
        {
            if (index == 0)
            {
                m_sign.Font = m_sign.Font.Clone((MyStringHash?)null, (float?)value, (Color?)null, (MyFontType?)null);
            }
        }

        public void Close()
        {
            m_sign = null;
        }

        public void ResetSize()
        {
            m_sign.Font = m_sign.Font.Clone((MyStringHash?)null, m_size, (Color?)null, (MyFontType?)null);
        }
    }
}
