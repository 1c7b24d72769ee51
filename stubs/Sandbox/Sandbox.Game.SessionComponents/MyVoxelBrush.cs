// Stand-in for the engine's Sandbox.Game.SessionComponents: voxel hand brushes, found by their [MyVoxelHandBrush] name; a brush keeps its shape.
using System;
using System.Collections.Generic;
using Sandbox.Engine.Voxels;
using Sandbox.Engine.Voxels.Shape;
using Sandbox.Game.Entities;
using Sandbox.Graphics.GUI;
using VRage.Voxels;
using VRageMath;

namespace Sandbox.Game.SessionComponents
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MyVoxelHandBrushAttribute : Attribute
    {
        public readonly string Name;

        public MyVoxelHandBrushAttribute(string name) { Name = name; }
    }

    public abstract class MyVoxelBrush<TShape> where TShape : MyShape, new()
    {
        public readonly TShape Shape = new TShape();

        public abstract float MinScale { get; }
        public abstract float MaxScale { get; }
        public abstract bool AutoRotate { get; }
        public abstract string SubtypeName { get; }
        public virtual IEnumerable<MyGuiControlBase> CustomControls { get { yield break; } }

        /// <summary>
        /// Fill, Paint and CutOut only report the shape as changed and ignore matId; unlike the
        /// game's brushes, they edit no voxels of the map.
        /// </summary>
        public virtual void Fill(MyVoxelBase map, byte matId) => MyVoxelManipulator.NotifyVoxelChanged(MyStorageDataTypeFlags.ContentAndMaterial, map, Shape);
        public virtual void Paint(MyVoxelBase map, byte matId) => MyVoxelManipulator.NotifyVoxelChanged(MyStorageDataTypeFlags.Material, map, Shape);
        public virtual void CutOut(MyVoxelBase map) => MyVoxelManipulator.NotifyVoxelChanged(MyStorageDataTypeFlags.Content, map, Shape);
        public virtual void Draw(ref Color color) { }
    }
}
