/*
 * Menu context for changing a character's look from an identity. Init builds a color-mask source
 * and a model source and stores them under "ColorMask" and "Model". ResetColor and ResetModel hand
 * a reset request to the matching source and do nothing if that source was never created.
 */
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using ObjectBuilders.GUI;
using VRage.Utils;
using Sandbox.Game.Players;

namespace Medieval.GUI.ContextMenu.Contexts
{
    [MyContextMenuContextType(typeof(MyObjectBuilder_WardrobeContext), isLocal: true)]
    public class MyWardrobeContext : MyContextMenuContext
    {
        private MyCharacterColorDataSource m_colorData;
        private MyCharacterModelDataSource m_modelData;

        public override void Init(object[] contextParams)
        {
            CheckParams(contextParams, typeof(MyIdentity));

            MyIdentity identity = contextParams[0] as MyIdentity;
            // The color source is created only for a non-null identity. The model source below is
            // created either way.
            if (identity != null)
            {
                m_colorData = new MyCharacterColorDataSource(identity);
                // Indexer assignment replaces any earlier entry, so running Init again overwrites
                // the sources instead of adding duplicates.
                m_dataSources[MyStringId.GetOrCompute("ColorMask")] = m_colorData;
            }

            m_modelData = new MyCharacterModelDataSource(identity);
            m_dataSources[MyStringId.GetOrCompute("Model")] = m_modelData;
        }

        public void ResetColor()
        {
            if (m_colorData == null)
                return;

            m_colorData.ResetColor();
        }

        public void ResetModel()
        {
            if (m_modelData == null)
                return;

            m_modelData.ResetModel();
        }
    }
}
