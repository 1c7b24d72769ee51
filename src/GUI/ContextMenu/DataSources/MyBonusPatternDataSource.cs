/*
 * Exposes a banner's bonus patterns to context menu grid and array controls as a wrapping,
 * nullable selection. The constructor reads the pattern list from the banner component and tries
 * to get or create the banner for the given id. Each change of SelectedIndex, whether set directly
 * or through NextPattern and PreviousPattern, raises SelectionChanged and then applies the chosen
 * pattern to the banner locally. Close drops the component, pattern list and banner references.
 */
using System;
using Medieval.GameSystems;
using VRage.Collections;
using VRage.Utils;


namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MyBonusPatternDataSource : 
        IMyGridDataSource<MyBannerComponent.BonusPatternDefinition>,
        IMyArrayDataSource<MyBannerComponent.BonusPatternDefinition>,
        IMyContextMenuDataSource
    {
        private MyBannerComponent m_bannerComp;
        private MyBannerComponent.Banner m_banner;

        private int? m_selectedIndex;

        public event Action SelectionChanged;

        private long m_bannerId;

        private ListReader<MyBannerComponent.BonusPatternDefinition> m_patterns = null;

        public int? SelectedIndex
        {
            get => m_selectedIndex;
            set
            {
                if (value != m_selectedIndex && Length > 0)
                {
                    // Wraps the value into range, e.g. with Length 4 a value of -1 becomes 3 and 4
                    // becomes 0. A null value stays null and still raises the change when
                    // something was selected; with no patterns nothing changes.
                    m_selectedIndex = (Length + value) % Length;
                    OnSelectionChanged();
                }
            }
        }

        public int Length => m_patterns.Count;
        public MyBonusPatternDataSource(MyBannerComponent bannerComp, long bannerId)
        {
            m_bannerComp = bannerComp;
            // With a null component the constructor stops here, so neither the pattern list nor
            // the banner is loaded.
            if (m_bannerComp == null)
                return;
            m_bannerId = bannerId;

            m_patterns = m_bannerComp.GetBonusPatterns();
            m_banner = TryGetBanner();
            m_selectedIndex = null;
        }
        public MyBannerComponent.BonusPatternDefinition GetData(int index)
        {
            return m_patterns[index];
        }
        public void SetData(int index, MyBannerComponent.BonusPatternDefinition value)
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
            // From no selection the first step picks index 0; otherwise the index advances and
            // wraps, e.g. 3 becomes 0 when Length is 4.
            if (SelectedIndex.HasValue)
            {
                SelectedIndex = (SelectedIndex + 1) % Length;
                return;
            }
            SelectedIndex = new int?(0);
        }

        public void PreviousPattern()
        {
            if (SelectedIndex.HasValue)
            {
                SelectedIndex = (Length + SelectedIndex - 1) % Length;
                return;
            }
            // From no selection the last pattern is picked; with an empty list the setter ignores
            // the resulting -1.
            SelectedIndex = new int?(m_patterns.Count - 1);
        }

        internal void OnSelectionChanged()
        {
            SelectionChanged?.Invoke();
            // The banner is fetched again here because the constructor's attempt may have returned
            // null; the pattern is applied only once a banner exists and an index is selected.
            if (m_banner == null)
            {
                m_banner = TryGetBanner();
            }
            if (m_banner != null)
            {
                if (SelectedIndex.HasValue)
                    m_banner.ChangeBonusLayerPattern_Local(SelectedIndex.Value, true);
            }
        }

        private MyBannerComponent.Banner TryGetBanner()
        {
            if (m_bannerComp == null)
                return null;

            // Also caches the result in m_banner, so callers that ignore the return value still
            // see it.
            m_banner = m_bannerComp.TryGetOrCreateBanner(m_bannerId);
            return m_banner;
        }
    }
}
