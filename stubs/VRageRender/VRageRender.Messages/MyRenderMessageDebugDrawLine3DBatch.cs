// Stand-in for the engine's VRageRender.Messages: a debug line batch, which keeps its lines; nothing is drawn.
using System;
using System.Collections.Generic;
using VRageMath;

namespace VRageRender.Messages
{
    public class MyRenderMessageDebugDrawLine3DBatch : IDisposable
    {
        public MatrixD WorldMatrix = MatrixD.Identity;
        public bool DepthRead;
        public readonly List<(Vector3D From, Color FromColor, Vector3D To, Color ToColor)> Lines = new List<(Vector3D, Color, Vector3D, Color)>();

        public void AddLine(Vector3D from, Color fromColor, Vector3D to, Color toColor) => Lines.Add((from, fromColor, to, toColor));

        public void Dispose() => Lines.Clear();
    }
}
