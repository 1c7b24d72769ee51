// Stand-in for the engine's Sandbox.Game.World: the sector's active camera (seeing through the active camera component, kept as set without one), sun and fog settings, kept as set.
using VRageMath;

namespace Sandbox.Game.World
{
    public class MyCameraShake
    {
        /// <summary>
        /// Both Start overloads have empty bodies in this stub, so no shake ever plays, unlike the
        /// game, where a started shake moves the camera view.
        /// </summary>
        public void Start(double duration, double severity) { }
        public void Start(double duration, double severity, Vector3D direction) { }
    }

    public struct MyProjectionSetup
    {
        public Matrix ProjectionMatrix;
    }

    public class MyCamera
    {
        public MatrixD WorldMatrix = MatrixD.Identity;
        public readonly MyCameraShake Shake = new MyCameraShake();
        public string SubtypeId;

        public Vector3D GetPosition() => GetWorldMatrix().Translation;
        public MatrixD GetWorldMatrix() => VRage.Components.Entity.Camera.MyCameraComponent.ActiveCamera?.GetWorldMatrix() ?? WorldMatrix;
        public MatrixD GetViewMatrix() => MatrixD.Invert(GetWorldMatrix());
        /// <summary>
        /// This stub always gives an identity projection matrix, unlike the game, which gives the
        /// camera's perspective projection.
        /// </summary>
        public MyProjectionSetup GetProjectionSetup() => new MyProjectionSetup { ProjectionMatrix = Matrix.Identity };
    }

    public class MyEnvironmentLightData
    {
        public float SkyboxBrightness;
        public float ShadowFadeoutMultiplier;
        public float EnvAtmosphereBrightness;
        public float EnvSkyboxBrightness;
        public float EnvShadowFadeoutMultiplier;
        public float SunDiffuseFactor;
        public float SunGlossFactor;
        public Color SunColorRaw;
        public float AmbientForwardPass;
        public float AmbientDiffuseFactor;
        public float AmbientSpecularFactor;
        public float GlassAmbient;
    }

    public class MySunProperties
    {
        public float SunIntensity;
        public readonly MyEnvironmentLightData EnvironmentLight = new MyEnvironmentLightData();
    }

    public class MyFogProperties
    {
        public float FogMultiplier;
        public float FogDensity;
        public Vector3 FogColor;
    }

    public static class MySector
    {
        public static MyCamera ActiveCamera = new MyCamera();
        public static readonly MySunProperties SunProperties = new MySunProperties();
        public static readonly MyFogProperties FogProperties = new MyFogProperties();
    }
}
