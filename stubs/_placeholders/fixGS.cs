// Placeholders of part "fixGS" for types owned by other parts (guiB2: MyBannerComponent; sesA2: faction object builders); the lead deletes this folder.
using System;
using System.Collections.Generic;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems
{
    public class MyBannerComponent : MySessionComponent
    {
        public static MyBannerComponent Static => null;

        public event Action<Banner> OnBannerChanged;

        public Banner TryGetOrCreateBanner(long id) => null;

        public class Banner
        {
            public Color BackgroundColor;
            public int LayerCount;
            public string BonusPattern;

            public BuilderPlaceholder GetBannerBuilder() => null;
            public void Init(object builder) { }
            public BannerLayer GetLayer(int index) => null;
        }

        public class BuilderPlaceholder
        {
            public int BannerId;
        }

        public class BannerLayer
        {
            public MyStringHash Pattern;
            public Color Color;
        }
    }
}
