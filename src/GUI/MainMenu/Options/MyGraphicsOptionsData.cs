/*
 * Holds one complete set of graphics options as a value struct and offers two comparisons over it.
 * Equals checks all twelve fields, and EqualsPreset checks the same fields except FieldOfView.
 */
using System;
using Sandbox;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Utils;
using VRageMath;
using MyRenderProxy = VRageRender.MyRenderProxy;
using VRageRender;

namespace Medieval.GUI.MainMenu.Options
{
    public struct MyGraphicsOptionsData : IEquatable<MyGraphicsOptionsData>
    {
        public MyAntialiasingMode AntialiasingMode;
        public MyShadowsQuality ShadowQuality;
        public MyAmbientOcclusion AmbientOcclusion;

        public MyTextureQuality TextureQuality;
        public MyRenderQualityEnum ModelQuality;
        public MyRenderQualityEnum ShadingQuality;
        public MyRenderQualityEnum TerrainQuality;
        public MyTextureAnisoFiltering AnisotropicFiltering;

        /// <summary>
        /// These floats are compared exactly, so values that differ only by rounding are unequal in
        /// both methods.
        /// </summary>
        public float GrassDrawDistance;
        public float GrassDensityFactor;
        public float VegetationDistance;
        public float FieldOfView;

        /// <summary>
        /// Enums are compared by value and floats with !=, so a NaN in any float field makes this
        /// method return false.
        /// </summary>
        public bool Equals(MyGraphicsOptionsData other)
        {
            if (this.AntialiasingMode != other.AntialiasingMode)
                return false;
            if (this.ShadowQuality != other.ShadowQuality)
                return false;
            if (this.AmbientOcclusion != other.AmbientOcclusion)
                return false;
            if (this.TextureQuality != other.TextureQuality)
                return false;
            if (this.ModelQuality != other.ModelQuality)
                return false;
            if (this.ShadingQuality != other.ShadingQuality)
                return false;
            if (this.TerrainQuality != other.TerrainQuality)
                return false;
            if (this.AnisotropicFiltering != other.AnisotropicFiltering)
                return false;
            if (this.GrassDrawDistance != other.GrassDrawDistance)
                return false;
            if (this.GrassDensityFactor != other.GrassDensityFactor)
                return false;
            if (this.VegetationDistance != other.VegetationDistance)
                return false;
            if (this.FieldOfView != other.FieldOfView)
                return false;

            return true;
        }

        /// <summary>
        /// Two snapshots that differ only in FieldOfView, such as 70 and 90 with everything else
        /// the same, give Equals false but EqualsPreset true.
        /// </summary>
        public bool EqualsPreset(MyGraphicsOptionsData other)
        {
            //Skipping field of view, this can be changed by camera no matter what preset is used.
            if (this.AntialiasingMode != other.AntialiasingMode)
                return false;
            if (this.ShadowQuality != other.ShadowQuality)
                return false;
            if (this.AmbientOcclusion != other.AmbientOcclusion)
                return false;
            if (this.TextureQuality != other.TextureQuality)
                return false;
            if (this.ModelQuality != other.ModelQuality)
                return false;
            if (this.ShadingQuality != other.ShadingQuality)
                return false;
            if (this.TerrainQuality != other.TerrainQuality)
                return false;
            if (this.AnisotropicFiltering != other.AnisotropicFiltering)
                return false;
            if (this.GrassDrawDistance != other.GrassDrawDistance)
                return false;
            if (this.GrassDensityFactor != other.GrassDensityFactor)
                return false;
            if (this.VegetationDistance != other.VegetationDistance)
                return false;

            return true;
        }
    }
}
