/*
 * Edits voxel terrain with a spherical brush whose density is shaped by nearby landscaping
 * triangles. Before each operation the brush sets the shape's Invert flag: Fill and Paint run the
 * base fill with it off, and CutOut runs with it on. Prepare collects triangles within the
 * sphere's radius from the target's MyLandscapingSystem and moves them into the shape's local
 * space. GetVolume then scales the sphere's density by a signed distance to those triangles'
 * planes, and Clean returns the pooled list, so Prepare, then GetVolume, then Clean is the
 * required order.
 */
using Medieval.Entities.Components.Shovel;
using Sandbox.Engine.Voxels;
using Sandbox.Engine.Voxels.Shape;
using Sandbox.Game.Entities;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.SessionComponents;
using Sandbox.Graphics.GUI;
using System;
using System.Collections.Generic;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Serialization;
using VRage.Utils;
using VRageMath;

namespace Medieval.VoxelHands
{
    [MyVoxelHandBrush("Landscape")]
    public sealed class MyLandscapingBrush : MyVoxelBrush<MyShapeLandscaping>
    {
        public MyLandscapingBrush()
        {
            // The brush starts at its smallest allowed radius.
            Shape.Radius = MinScale;
        }

        public override void Fill(MyVoxelBase map, byte matId)
        {
            Shape.Invert = false;
            base.Fill(map, matId);
        }

        public override void Paint(MyVoxelBase map, byte matId)
        {
            Shape.Invert = false;
            // Paint calls the base Fill with Invert off, so it behaves the same as Fill.
            base.Fill(map, matId);
        }

        public override void CutOut(MyVoxelBase map)
        {
            Shape.Invert = true;
            base.CutOut(map);
        }

        public override float MinScale
        {
            get { return 1.5f; }
        }

        public override float MaxScale
        {
            // The largest radius is four voxel-hand grid cells.
            get { return MySessionComponentVoxelHand.GRID_SIZE * 4.0f; }
        }

        public override bool AutoRotate
        {
            get { return false; }
        }

        public override string SubtypeName
        {
            get { return "Sphere"; }
        }
        public override void Draw(ref Color color)
        {
            var worldMatrix = Shape.Transform.TransformMatrix;
            MySimpleObjectDraw.DrawTransparentSphere(ref worldMatrix, Shape.Radius, ref color);
        }

        public override IEnumerable<MyGuiControlBase> CustomControls
        {
            get
            {
                // Each time the property is enumerated it builds a new slider, running from
                // MinScale to MaxScale in steps of 0.5 and starting at the current radius.
                var slider = new MyLabelledSlider(MyTexts.GetString(MyCommonTexts.VoxelHandProperty_Sphere_Radius), Shape.Radius, MinScale, MaxScale, 0.5f);
                slider.ValueChanged += LabelledSlider_ValueChanged;
                yield return slider;
            }
        }

        void LabelledSlider_ValueChanged(MyLabelledSlider slider, float newValue)
        {
            Shape.Radius = newValue;
        }
    }

    [Serializable]
    public class MyShapeLandscaping : MyShapeSphere
    {
        /// <summary>
        /// A landscaping triangle in the shape's local space, holding its plane and twice its area
        /// for the inside test.
        /// </summary>
        struct Triangle
        {
            // Vertices
            public readonly Vector3 V0;
            public readonly Vector3 V1;
            public readonly Vector3 V2;
            public readonly Plane Plane;
            // Double the area of the triangle
            public readonly float Area2;
            public Triangle(ref MyLandscapingSystem.LevelingTriangle tri)
            {
                V0 = (Vector3)tri.P0;
                V1 = (Vector3)tri.P1;
                V2 = (Vector3)tri.P2;
                // The length of the cross product of two edges is twice the triangle's area.
                Area2 = Vector3.Cross(V1 - V0, V2 - V0).Length();
                Plane = new Plane(V0, tri.Normal);
            }
            /// <summary>
            /// Projects the point onto the plane and adds up the areas of the three triangles it
            /// forms with each pair of vertices, as fractions of the whole. They sum to 1 only when
            /// the point is inside; at the centroid each fraction is 1/3. The method returns as
            /// soon as the running sum passes 1.
            /// </summary>
            public bool IsInside(ref Vector3 localPosition)
            {
                Vector3 projected = default(Vector3);
                Plane.Project(ref localPosition, ref projected);
                var v0 = V0 - projected;
                var v1 = V1 - projected;
                var v2 = V2 - projected;
                // Calc areas of each triangle between the projected point 
                // and each pair of vertices
                // If the triangles areas add up to more than the full area, the point is outside
                var a1 = (float)(Vector3.Cross(v1, v2).Length() / Area2);
                if (a1 > 1) return false;
                var a2 = (float)(Vector3.Cross(v2, v0).Length() / Area2);
                if (a1 + a2 > 1) return false;
                var a3 = (float)(Vector3.Cross(v1, v0).Length() / Area2);
                if (a1 + a2 + a3 > 1) return false;
                return true;
            }
        }

        [NoSerialize]
        List<Triangle> m_boundingPlanes;

        /// <summary>
        /// Flips the sign of every plane distance, so cutting works on the opposite side of the
        /// surface from filling.
        /// </summary>
        public bool Invert;

        public override byte GetVolume(ref Vector3 localPosition)
        {
            var vol = base.GetVolume(ref localPosition);
            // Points outside the sphere stay empty whatever the triangles say.
            if (vol == 0) return 0;
            // Without a prepared list, the plain sphere volume is used.
            if (m_boundingPlanes == null) return vol;
            float dist = float.PositiveInfinity;
            float maxInsideDist = float.PositiveInfinity;
            var triangles = m_boundingPlanes.GetInternalArray();
            for (int i = 0, count = m_boundingPlanes.Count; i < count; ++i)
            {
                // Negated signed distance to the triangle's plane: positive on the side opposite
                // the plane normal.
                float d = -(triangles[i].Plane.D + triangles[i].Plane.Normal.Dot(localPosition));
                if (Invert) d = -d;
                // The smallest distance among triangles whose area contains the point's projection
                // takes priority; the smallest distance over all planes is used only when no
                // triangle contains it.
                if (triangles[i].IsInside(ref localPosition))
                {
                    if (d < maxInsideDist) maxInsideDist = d;
                }
                if (d < dist) dist = d;
            }
            if (maxInsideDist != float.PositiveInfinity) dist = maxInsideDist;

            // The density from the distance is scaled by the sphere's own volume over 255, so a
            // full sphere volume of 255 leaves it unchanged.
            return (byte)(SignedDistanceToDensity(-dist) * vol / 255);
        }

        public override void Prepare(ref MyVoxelManipulator.ChunkData opData)
        {
            base.Prepare(ref opData);
            // Create a list of triangles around this area
            // To determine the distance to the point in question
            m_boundingPlanes = PoolManager.Get<List<Triangle>>();
            var levelingSystem = opData.Target.Components.Get<MyLandscapingSystem>();
            // With no landscaping system on the target the list stays empty.
            if (levelingSystem != null)
            {
                List<MyLandscapingSystem.LevelingTriangle> triangles;
                using (PoolManager.Get(out triangles))
                {
                    levelingSystem.GetTrianglesInRange(Position, Radius, triangles);
                    // The inverse transform takes the triangle corners from world space into the
                    // same local space as the positions passed to GetVolume.
                    var transform = InverseTransform;
                    for(int i=0;i<triangles.Count;i++)
                    {
                        var tri = triangles[i];
                        MyTransformD.Transform(ref tri.P0, ref transform, out tri.P0);
                        MyTransformD.Transform(ref tri.P1, ref transform, out tri.P1);
                        MyTransformD.Transform(ref tri.P2, ref transform, out tri.P2);
                        m_boundingPlanes.Add(new Triangle(ref tri));
                    }
                }
            }
        }

        public override void Clean()
        {
            base.Clean();
            PoolManager.Return(ref m_boundingPlanes);
        }
    }
}
