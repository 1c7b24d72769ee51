// Stand-in for the engine's Sandbox.Engine.Platform.VideoMode: the current graphics and device settings, kept when applied and written to the config when saved.
using VRageRender;

namespace Sandbox.Engine.Platform.VideoMode
{
    public struct MyGraphicsUserSettings
    {
        public MyAntialiasingMode AntialiasingMode;
        public MyShadowsQuality ShadowQuality;
        public MyAmbientOcclusion AmbientOcclusion;
        public MyTextureQuality TextureQuality;
        public MyRenderQualityEnum ModelQuality;
        public MyRenderQualityEnum ShadingQuality;
        public MyTextureAnisoFiltering AnisotropicFiltering;
        public float GrassDensityFactor;
        public float GrassDrawDistance;
    }

    public struct MyGraphicsSettings
    {
        public MyGraphicsUserSettings UserSettings;
        public MyRenderQualityEnum TerrainLodQuality;
        public float VegetationDistance;
        public float FieldOfView;
    }

    public struct MyRenderDeviceSettings
    {
        public int AdapterOrdinal;
        public int NewAdapterOrdinal;
        public MyWindowModeEnum WindowMode;
        public int BackBufferWidth;
        public int BackBufferHeight;
        public bool VSync;
    }

    public struct MyDisplayMode
    {
        public int Width;
        public int Height;

        public MyDisplayMode(int width, int height) { Width = width; Height = height; }
    }

    public class MyAdapterInfo
    {
        public string Name;
        public MyDisplayMode[] SupportedDisplayModes;
    }

    public enum MyAspectRatioEnum
    {
        Normal_4_3,
        Normal_16_9,
        Normal_16_10,
        Unsupported,
    }

    public struct MyAspectRatio
    {
        public MyAspectRatioEnum AspectRatioEnum;
        public float AspectRatioNumber;
        public string TextShort;
        public bool IsSupported;

        public MyAspectRatio(MyAspectRatioEnum e, float number, string text, bool supported)
        {
            AspectRatioEnum = e;
            AspectRatioNumber = number;
            TextShort = text;
            IsSupported = supported;
        }
    }

    public static class MyVideoSettingsManager
    {
        public enum ChangeResult
        {
            Success,
            NothingChanged,
            Failed,
        }

        private static readonly MyAspectRatio[] AspectRatios =
        {
            new MyAspectRatio(MyAspectRatioEnum.Normal_4_3, 4f / 3f, "4:3", true),
            new MyAspectRatio(MyAspectRatioEnum.Normal_16_9, 16f / 9f, "16:9", true),
            new MyAspectRatio(MyAspectRatioEnum.Normal_16_10, 16f / 10f, "16:10", true),
            new MyAspectRatio(MyAspectRatioEnum.Unsupported, 0f, "", false),
        };

        /// <summary>
        /// This stub has one fixed adapter with two display modes, whereas the engine lists the
        /// machine's actual display adapters and their modes.
        /// </summary>
        public static MyAdapterInfo[] Adapters =
        {
            new MyAdapterInfo
            {
                Name = "Default adapter",
                SupportedDisplayModes = new[] { new MyDisplayMode(1280, 720), new MyDisplayMode(1920, 1080) },
            },
        };

        public static MyGraphicsSettings CurrentGraphicsSettings = new MyGraphicsSettings
        {
            UserSettings = new MyGraphicsUserSettings
            {
                AntialiasingMode = MyAntialiasingMode.FXAA,
                ShadowQuality = MyShadowsQuality.MEDIUM,
                AmbientOcclusion = MyAmbientOcclusion.SSAO,
                TextureQuality = MyTextureQuality.MEDIUM,
                ModelQuality = MyRenderQualityEnum.NORMAL,
                ShadingQuality = MyRenderQualityEnum.NORMAL,
                AnisotropicFiltering = MyTextureAnisoFiltering.X4,
                GrassDensityFactor = 1f,
                GrassDrawDistance = 100f,
            },
            TerrainLodQuality = MyRenderQualityEnum.NORMAL,
            VegetationDistance = 1000f,
            FieldOfView = 70f * (float)System.Math.PI / 180f,
        };

        public static MyRenderDeviceSettings CurrentDeviceSettings = new MyRenderDeviceSettings
        {
            WindowMode = MyWindowModeEnum.Window,
            BackBufferWidth = 1280,
            BackBufferHeight = 720,
        };

        /// <summary>
        /// Only the stored settings change here, and nothing reaches a renderer, whereas the engine
        /// applies the settings to the render device.
        /// </summary>
        public static ChangeResult Apply(MyGraphicsSettings settings)
        {
            if (settings.Equals(CurrentGraphicsSettings))
                return ChangeResult.NothingChanged;
            CurrentGraphicsSettings = settings;
            return ChangeResult.Success;
        }

        /// <summary>
        /// The new adapter is only checked against the fixed list and stored, and no device is
        /// reset or recreated as it is in the engine.
        /// </summary>
        public static ChangeResult Apply(MyRenderDeviceSettings settings)
        {
            if (settings.NewAdapterOrdinal < 0 || settings.NewAdapterOrdinal >= Adapters.Length)
                return ChangeResult.Failed;
            settings.AdapterOrdinal = settings.NewAdapterOrdinal;
            if (settings.Equals(CurrentDeviceSettings))
                return ChangeResult.NothingChanged;
            CurrentDeviceSettings = settings;
            return ChangeResult.Success;
        }

        public static void SaveCurrentSettings()
        {
            var config = MySandboxGame.Config;
            if (config == null)
                return;
            config.GraphicsSettings = CurrentGraphicsSettings;
            config.DeviceSettings = CurrentDeviceSettings;
            config.Save();
        }

        public static void GetFovBounds(out float minRadians, out float maxRadians)
        {
            minRadians = 40f * (float)System.Math.PI / 180f;
            maxRadians = 90f * (float)System.Math.PI / 180f;
        }

        /// <summary>
        /// Always false in this stub, whereas the engine derives triple-head from the current
        /// resolution.
        /// </summary>
        public static bool IsTripleHead() => false;

        public static MyAspectRatio GetAspectRatio(MyAspectRatioEnum e) => AspectRatios[(int)e];

        public static MyAspectRatioEnum GetClosestAspectRatio(float ratio)
        {
            var best = MyAspectRatioEnum.Unsupported;
            var bestDistance = float.MaxValue;
            foreach (var r in AspectRatios)
            {
                var distance = System.Math.Abs(r.AspectRatioNumber - ratio);
                if (r.IsSupported && distance < bestDistance)
                {
                    best = r.AspectRatioEnum;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>
        /// The adapter index is ignored here and 16:9 is always returned, whereas the engine bases
        /// the ratio on the given adapter.
        /// </summary>
        public static MyAspectRatio GetRecommendedAspectRatio(int adapterIndex) => GetAspectRatio(MyAspectRatioEnum.Normal_16_9);
    }
}
