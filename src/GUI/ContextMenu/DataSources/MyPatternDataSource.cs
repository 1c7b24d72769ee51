/*
 * Lists the pattern choices for one banner layer and applies the selected pattern to the banner
 * locally as the selection moves. The constructor clamps the layer, loads that layer's patterns
 * from the banner component and starts with no selection. Changes go through the SelectedIndex
 * setter, which wraps the index and calls OnSelectionChanged. That method raises SelectionChanged
 * first and then sets the layer's pattern on the banner, fetching or creating the banner if it was
 * not yet available. Close drops all references.
 */
using Medieval.Definitions;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Definitions;
using System;
using VRage.Collections;
using VRageMath;

namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MyPatternDataSource : IMyGridDataSource<MyBannerPatternsDefinition.LayerPatternDefinition>
    {
        MyBannerComponent m_bannerComp;

        ListReader<MyBannerPatternsDefinition.LayerPatternDefinition> m_patterns = null;
        MyBannerComponent.Banner m_banner;

        int? m_selectedIndex;
        long m_bannerId;
        int m_layer;

        public int? SelectedIndex
        {
            get
            {
                return m_selectedIndex;
            }
            set
            {
                if (m_selectedIndex != value && Length > 0)
                {
                    // Wraps into range, so -1 selects the last pattern. With no patterns the
                    // selection is left as it is.
                    m_selectedIndex = ((Length + value) % Length);
                    OnSelectionChanged();
                }
            }
        }

        public event Action SelectionChanged;

        public int Length => m_patterns.Count;

        public MyPatternDataSource(MyBannerComponent bannerComp, long bannerId, int layer)
        {
            m_bannerComp = bannerComp;
            if (m_bannerComp == null)
                return;

            m_bannerId = bannerId;

            // Clamped to at least 1, so patterns are never applied to layer 0, which the color
            // source uses for the background.
            m_layer = MathHelper.Clamp(layer, 1, MyBannerComponent.LAYER_NUMBER);
            m_patterns = m_bannerComp.GetLayerPatterns(m_layer);

            m_banner = TryGetBanner();

            m_selectedIndex = null;
        }

        public MyBannerPatternsDefinition.LayerPatternDefinition GetData(int index)
        {
            return m_patterns.ItemAt(index);
        }

        public void SetData(int index, MyBannerPatternsDefinition.LayerPatternDefinition value)
        {
        }

        public void Close()
        {
            m_bannerComp = null;
            m_patterns = null;
            m_banner = null;
        }

        public void NextPattern()
        {
            if (m_selectedIndex != null)
            {
                // From the last of 5 patterns, (4 + 1) % 5 wraps to 0.
                SelectedIndex = ((m_selectedIndex + 1) % Length);
            }
            else
            {
                SelectedIndex = 0;
            }
        }

        public void PreviousPattern()
        {
            if (m_selectedIndex != null)
            {
                // From index 0 of 5, (5 + 0 - 1) % 5 gives 4.
                SelectedIndex = ((Length + m_selectedIndex - 1) % Length);
            }
            else
            {
                // With nothing selected, stepping back starts at the last pattern.
                SelectedIndex = m_patterns.Count - 1;
            }
        }

        internal void OnSelectionChanged()
        {
            SelectionChanged?.Invoke();
            // The event has already been raised even when no banner can be obtained; only the
            // pattern change is skipped.
            if (m_banner == null)
            {
                m_banner = TryGetBanner();
                if (m_banner == null)
                    return;
            }

            if (m_selectedIndex != null)
            {
                // The pattern list is read again from the component rather than from the cached
                // m_patterns.
                ListReader<MyBannerPatternsDefinition.LayerPatternDefinition> patterns = m_bannerComp.GetLayerPatterns(m_layer);
                MyBannerPatternsDefinition.LayerPatternDefinition selectedPattern = patterns[m_selectedIndex.Value];
                m_banner.ChangeLayerPattern_Local(m_layer, selectedPattern);
            }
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
