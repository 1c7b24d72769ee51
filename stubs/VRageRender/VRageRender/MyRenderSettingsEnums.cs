// Stand-in for the engine's VRageRender: the video settings' enums.
namespace VRageRender
{
    public enum MyRenderQualityEnum
    {
        LOW,
        NORMAL,
        HIGH,
        EXTREME,
    }

    public enum MyShadowsQuality
    {
        LOW,
        MEDIUM,
        HIGH,
    }

    public enum MyTextureQuality
    {
        LOW,
        MEDIUM,
        HIGH,
    }

    public enum MyTextureAnisoFiltering
    {
        NONE,
        X1,
        X4,
        X8,
        X16,
    }

    public enum MyAntialiasingMode
    {
        NONE,
        FXAA,
    }

    public enum MyAmbientOcclusion
    {
        DISABLED,
        SSAO,
        HBAO,
    }

    public enum MyWindowModeEnum
    {
        Window,
        FullscreenWindow,
        Fullscreen,
    }

    public enum MyTextureType
    {
        Emissive,
        Emissive3D,
        AlphaSmoothness,
    }

    public enum MyGeneratedTextureType
    {
        RT_Color,
        RT_AlphaMask,
    }
}
