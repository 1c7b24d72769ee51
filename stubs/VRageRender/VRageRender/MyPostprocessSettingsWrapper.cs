// Stand-in for the engine's VRageRender: the postprocess settings (bloom, tonemapping, sepia) kept as set; nothing is rendered.
using VRageMath;

namespace VRageRender
{
    public struct MyPostprocessSettingsData
    {
        public float BloomExposure;
        public float BloomLumaThreshold;
        public float BloomEmissiveness;
        public float BloomDepthSlope;
        public float BloomDepthStrength;
        public float BloomMult;
        public float ConstantLuminance;
        public float LuminanceExposure;
        public float Brightness;
        public float BrightnessFactorR;
        public float BrightnessFactorG;
        public float BrightnessFactorB;
        public float WhitePoint;
        public float Saturation;
        public float Contrast;
        public float Vibrance;
        public float SepiaStrength;
        public Vector3 LightColor;
        public Vector3 DarkColor;
    }

    public class MyPostprocessSettings
    {
        public int BloomSize;
        public MyPostprocessSettingsData Data;
    }

    public static class MyPostprocessSettingsWrapper
    {
        public static MyPostprocessSettings Settings = new MyPostprocessSettings();
    }
}
