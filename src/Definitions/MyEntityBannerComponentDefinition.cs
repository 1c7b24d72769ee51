/*
 * Builds the list of banner materials for an entity banner component, putting the builder's
 * top-level Material and Type first, followed by any Entries.
 */
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof (MyObjectBuilder_EntityBannerComponentDefinition))]
    public class MyEntityBannerComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Reduces the builder's banner type to a flag that is true only for BannerFaction.
        /// </summary>
        public class MyBannerMaterialEntry
        {
            public string Material;
            public bool IsFaction;

            public MyBannerMaterialEntry(string material, MyObjectBuilder_EntityBannerComponentDefinition.BannerType type)
            {
                Material = material;
                IsFaction = type == MyObjectBuilder_EntityBannerComponentDefinition.BannerType.BannerFaction;
            }
        }

        public MyBannerMaterialEntry[] Entries;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var banner = (MyObjectBuilder_EntityBannerComponentDefinition) builder;

            // One slot more than the builder's entries: 2 entries give an array of 3.
            Entries = new MyBannerMaterialEntry[1 + (banner.Entries?.Length ?? 0)];
            // Slot 0 is always filled, even when Material is null, so Entries is never empty.
            Entries[0] = new MyBannerMaterialEntry(banner.Material, banner.Type); // this is for the legacy format
            if (banner.Entries != null)
            {
                for (var i = 0; i < banner.Entries.Length; i++)
                {
                    var entry = banner.Entries[i];
                    Entries[i + 1] = new MyBannerMaterialEntry(entry.Material, entry.Type);
                }
            }
        }
    }
}
