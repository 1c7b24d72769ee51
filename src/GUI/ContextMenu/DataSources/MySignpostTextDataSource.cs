/*
 * Binds a single string context menu control directly to a signpost's text, reading and writing
 * the property with nothing cached, and needs no cleanup on Close.
 */
using Medieval.Entities.Components;


namespace Medieval.GUI.ContextMenu.DataSources
{
    internal class MySignpostTextDataSource : IMySingleValueDataSource<string>, IMyContextMenuDataSource
    {
        private readonly MySignpostComponent m_sign;

        public MySignpostTextDataSource(MySignpostComponent sign)
        {
            m_sign = sign;
        }

        public string GetData()
        {
            return m_sign.Text;
        }

        public void SetData(string value)
        {
            m_sign.Text = value;
        }

        public void Close()
        {
        }
    }
}
