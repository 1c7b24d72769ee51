// Stand-in for the engine's VRageRender.Messages: a vertex with a position and a colour, and lists of them built up triangle by triangle.
using System.Collections.Generic;
using VRageMath;

namespace VRageRender.Messages
{
    public struct MyFormatPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public MyFormatPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }
    }

    public static class MyFormatPositionColorExtensions
    {
        public static void AddTriangle(this List<MyFormatPositionColor> list, Vector3D v0, Color c0, Vector3D v1, Color c1, Vector3D v2, Color c2)
        {
            list.Add(new MyFormatPositionColor((Vector3)v0, c0));
            list.Add(new MyFormatPositionColor((Vector3)v1, c1));
            list.Add(new MyFormatPositionColor((Vector3)v2, c2));
        }
    }
}
