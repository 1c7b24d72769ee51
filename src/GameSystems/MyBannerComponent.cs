/*
 * Keeps the session's banners by id, saves and loads them, and pushes each change to the entity
 * components that show a banner. Edits on a Banner only mark it changed. SynchronizeIfChanged
 * later rebuilds its texture name, raises OnBannerChanged and calls UpdateBanner on every
 * component registered for that id. Components may register before their banner exists and then
 * get null back. Components queued with AddBannerToReregister are replayed whenever a new banner
 * is created. Bonus patterns are read on load from the pattern definition whose layer index is one
 * past the last regular layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Medieval.Definitions;
using Medieval.Entities.Components;
using ObjectBuilders.GameSystems;
using VRage.Collections;
using VRage.Game;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems
{
    [MySessionComponent(typeof(MyObjectBuilder_BannerComponent))]
    public class MyBannerComponent : MySessionComponent
    {
        /// <summary>
        /// Number of regular pattern layers. Layer 0 is the background and LAYER_NUMBER + 1 is the
        /// bonus layer, as GetLayerTooltip and OnLoad use them.
        /// </summary>
        public const int LAYER_NUMBER = 3;

        public class BonusPatternDefinition
        {
            public string Icon;
            public MyStringId Description;
            public Func<long, bool> Unlocked;

            /// <summary>
            /// A pattern with no Unlocked check counts as unlocked for every identity.
            /// </summary>
            public bool IsUnlocked(long identityId) => Unlocked == null || Unlocked(identityId);
        }

        public struct BannerLayer
        {
            public MyStringId Pattern;
            public Color Color;
        }

        public class Banner
        {
            private readonly MyBannerComponent m_owner;
            /// <summary>
            /// Slot 0 is never written because the background lives in BackgroundColor, so regular
            /// layers sit at indices 1 to LAYER_NUMBER.
            /// </summary>
            private readonly BannerLayer[] m_layers = new BannerLayer[LAYER_NUMBER + 1];
            /// <summary>
            /// Set by every edit and cleared only by SynchronizeIfChanged, so a second sync with no
            /// edits in between does nothing.
            /// </summary>
            private bool m_changed;

            public Banner(MyBannerComponent owner, long id)
            {
                m_owner = owner;
                Id = id;
                BackgroundColor = Color.White;
                BonusColor = Color.White;
            }

            public long Id { get; }
            public Color BackgroundColor { get; private set; }
            public Color BonusColor { get; private set; }
            public int BonusPattern { get; private set; }
            public int LayerCount => LAYER_NUMBER;
            public bool TexturesDirty { get; private set; }
            public string Texture3D { get; private set; } = "EMPTY";

            /// <summary>
            /// Out-of-range indices clamp instead of throwing. GetLayer(7) returns layer 3, and
            /// GetLayer(0) returns the unused default slot, not the background.
            /// </summary>
            public BannerLayer GetLayer(int index) => m_layers[MathHelper.Clamp(index, 0, LAYER_NUMBER)];

            /// <summary>
            /// Skip(1) drops the unused slot 0, so the saved Layers hold layers 1 to LAYER_NUMBER
            /// in order, which matches what Init reads back.
            /// </summary>
            public MyObjectBuilder_BannerComponent.BannerBuilder GetBannerBuilder() => new MyObjectBuilder_BannerComponent.BannerBuilder
            {
                BannerId = Id,
                BackgroundColor = BackgroundColor,
                BonusColor = BonusColor,
                BonusPattern = BonusPattern,
                Layers = m_layers.Skip(1).Select(l => new MyObjectBuilder_BannerComponent.LayerBuilder { Pattern = l.Pattern.String, Color = l.Color }).ToList(),
            };

            public void Init(MyObjectBuilder_BannerComponent.BannerBuilder builder)
            {
                BackgroundColor = builder.BackgroundColor;
                BonusColor = builder.BonusColor;
                BonusPattern = builder.BonusPattern;
                // Only the first LAYER_NUMBER saved layers are read. With five saved layers the
                // last two are ignored, and with fewer the remaining slots keep their values.
                for (int i = 0; i < Math.Min(builder.Layers.Count, LAYER_NUMBER); i++)
                    m_layers[i + 1] = new BannerLayer { Pattern = MyStringId.GetOrCompute(builder.Layers[i].Pattern), Color = builder.Layers[i].Color };
                Changed();
            }

            /// <summary>
            /// Layer 0 sets the background color. Any other value clamps to 1..LAYER_NUMBER, so
            /// layer 9 recolors layer 3 and a negative layer recolors layer 1.
            /// </summary>
            public void ChangeLayerColor_Local(int layer, Color color)
            {
                if (layer == 0)
                    BackgroundColor = color;
                else
                    m_layers[MathHelper.Clamp(layer, 1, LAYER_NUMBER)].Color = color;
                Changed();
            }

            /// <summary>
            /// A pattern cannot go on the background: layer 0 or below clamps to layer 1.
            /// </summary>
            public void ChangeLayerPattern_Local(int layer, MyBannerPatternsDefinition.LayerPatternDefinition pattern)
            {
                m_layers[MathHelper.Clamp(layer, 1, LAYER_NUMBER)].Pattern = pattern.Name;
                Changed();
            }

            public void ChangeBonusLayerPattern_Local(int pattern, bool local)
            {
                BonusPattern = pattern;
                Changed();
            }

            /// <summary>
            /// Edits only show after this runs. It rebuilds Texture3D, notifies OnBannerChanged
            /// subscribers, then notifies each registered component. Looping over a copy lets
            /// UpdateBanner register or unregister components without breaking the loop.
            /// </summary>
            public void SynchronizeIfChanged()
            {
                if (!m_changed)
                    return;
                m_changed = false;
                Texture3D = TextureName();
                TexturesDirty = false;
                m_owner.OnBannerChanged?.Invoke(this);
                if (m_owner.m_registered.TryGetValue(Id, out var registered))
                    foreach (var component in registered.ToArray())
                        component.UpdateBanner(Id);
            }

            // Nothing is drawn, so the texture made of the banner is known by what it is made of.
            private string TextureName()
            {
                // The name is Banner_, then the background color as eight hex digits, then each
                // layer's pattern name and color, then the bonus pattern number, all joined by
                // underscores. Two banners share a name only when every part matches.
                var name = new StringBuilder("Banner_").Append(BackgroundColor.PackedValue.ToString("X8"));
                for (int i = 1; i <= LAYER_NUMBER; i++)
                    name.Append('_').Append(m_layers[i].Pattern.String).Append('_').Append(m_layers[i].Color.PackedValue.ToString("X8"));
                return name.Append('_').Append(BonusPattern).ToString();
            }

            public void DrawBannerSprite(Vector2 size, Vector2 position, Vector2 origin, Color color, float scale) { }

            /// <summary>
            /// Marks the banner for the next SynchronizeIfChanged and raises nothing itself.
            /// </summary>
            private void Changed()
            {
                m_changed = true;
                TexturesDirty = true;
            }
        }

        private readonly Dictionary<long, Banner> m_banners = new Dictionary<long, Banner>();
        /// <summary>
        /// Components showing each banner id. A list stays in the dictionary even after
        /// unregistering empties it.
        /// </summary>
        private readonly Dictionary<long, List<MyEntityBannerComponent>> m_registered = new Dictionary<long, List<MyEntityBannerComponent>>();
        private readonly List<BonusPatternDefinition> m_bonusPatterns = new List<BonusPatternDefinition>();
        /// <summary>
        /// Components with the data index they passed in, waiting to be replayed on the next banner
        /// creation.
        /// </summary>
        private readonly List<(MyEntityBannerComponent, int)> m_toReregister = new List<(MyEntityBannerComponent, int)>();

        public static MyBannerComponent Static { get; private set; }

        public event Action<Banner> OnBannerChanged;
        public event Action<long> BannerCreated;

        protected override bool IsSerialized => true;

        /// <summary>
        /// Each saved banner is created if missing, filled, and synchronized at once, so
        /// OnBannerChanged subscribers and registered components see loaded banners immediately.
        /// </summary>
        protected override void Deserialize(MyObjectBuilder_SessionComponent objectBuilder)
        {
            base.Deserialize(objectBuilder);
            foreach (var builder in ((MyObjectBuilder_BannerComponent)objectBuilder).Banners)
            {
                var banner = TryGetOrCreateBanner(builder.BannerId);
                banner.Init(builder);
                banner.SynchronizeIfChanged();
            }
        }

        protected override MyObjectBuilder_SessionComponent Serialize()
        {
            var builder = (MyObjectBuilder_BannerComponent)base.Serialize();
            builder.Banners = m_banners.Values.Select(b => b.GetBannerBuilder()).ToList();
            return builder;
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            Static = this;
            foreach (var pattern in GetLayerPatterns(LAYER_NUMBER + 1))
                m_bonusPatterns.Add(new BonusPatternDefinition { Icon = pattern.Path.String, Description = pattern.Description });
        }

        /// <summary>
        /// Static is cleared only if it still points at this instance.
        /// </summary>
        protected override void OnUnload()
        {
            m_banners.Clear();
            m_registered.Clear();
            m_toReregister.Clear();
            m_bonusPatterns.Clear();
            if (Static == this)
                Static = null;
            base.OnUnload();
        }

        public Banner TryGetBanner(long bannerId) => m_banners.TryGetValue(bannerId, out var banner) ? banner : null;

        /// <summary>
        /// A new banner raises BannerCreated before queued components are replayed.
        /// </summary>
        public Banner TryGetOrCreateBanner(long bannerId)
        {
            var banner = TryGetBanner(bannerId);
            if (banner != null)
                return banner;
            banner = new Banner(this, bannerId);
            m_banners[bannerId] = banner;
            BannerCreated?.Invoke(bannerId);
            Reregister();
            return banner;
        }

        /// <summary>
        /// Registering twice adds nothing. The return is null while the banner does not exist yet,
        /// but the registration still stands, so the component is updated once the banner is
        /// created and synchronized.
        /// </summary>
        public Banner RegisterBannerEntityComponent(long bannerId, MyEntityBannerComponent component)
        {
            if (!m_registered.TryGetValue(bannerId, out var list))
                m_registered[bannerId] = list = new List<MyEntityBannerComponent>();
            if (!list.Contains(component))
                list.Add(component);
            return TryGetBanner(bannerId);
        }

        public void UnregisterBannerEntityComponent(long bannerId, MyEntityBannerComponent component)
        {
            if (m_registered.TryGetValue(bannerId, out var list))
                list.Remove(component);
        }

        public void AddBannerToReregister(MyEntityBannerComponent component, int dataIndex) => m_toReregister.Add((component, dataIndex));

        private void Reregister()
        {
            // The queue is copied and emptied before replaying. A component that queues itself
            // again during ReregisterBannerComponent then waits for the next banner creation
            // instead of running again in this loop.
            var pending = m_toReregister.ToArray();
            m_toReregister.Clear();
            foreach (var (component, dataIndex) in pending)
                component.ReregisterBannerComponent(dataIndex);
        }

        public ListReader<BonusPatternDefinition> GetBonusPatterns() => m_bonusPatterns;

        /// <summary>
        /// Uses the first patterns definition whose LayerIndex equals layer, or an empty list if
        /// none matches.
        /// </summary>
        public ListReader<MyBannerPatternsDefinition.LayerPatternDefinition> GetLayerPatterns(int layer)
        {
            var definition = MyDefinitionManager.GetOfType<MyBannerPatternsDefinition>().FirstOrDefault(d => d.LayerIndex == layer);
            return definition != null ? definition.GetPatterns() : ListReader<MyBannerPatternsDefinition.LayerPatternDefinition>.Empty;
        }

        /// <summary>
        /// Layer 0 gives Banner_Background and layers above LAYER_NUMBER give Banner_BonusLayer.
        /// Any other layer gives Banner_Layer plus its number, such as Banner_Layer2.
        /// </summary>
        public MyStringId GetLayerTooltip(int layer) => MyStringId.GetOrCompute(layer == 0 ? "Banner_Background" : layer > LAYER_NUMBER ? "Banner_BonusLayer" : "Banner_Layer" + layer);
    }
}
