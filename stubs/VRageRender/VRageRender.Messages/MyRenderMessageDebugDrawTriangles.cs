// Stand-in for the engine's VRageRender.Messages: a debug triangle batch, which keeps its vertices; nothing is drawn.
using System;
using System.Collections.Generic;
using VRageMath;

namespace VRageRender.Messages
{
    public class MyRenderMessageDebugDrawTriangles : IDisposable
    {
        public MatrixD WorldMatrix = MatrixD.Identity;
        public Color Color = Color.White;
        public readonly List<Vector3D> Vertices = new List<Vector3D>();

        public void AddTriangle(Vector3D v0, Vector3D v1, Vector3D v2)
        {
            Vertices.Add(v0);
            Vertices.Add(v1);
            Vertices.Add(v2);
        }

        public void Dispose() => Vertices.Clear();
    }
}
