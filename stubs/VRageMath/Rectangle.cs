// Stand-in for the engine's VRageMath: integer and float rectangles (position and size; right and bottom edges exclusive).
using System;
using System.Xml.Serialization;

namespace VRageMath
{
    [Serializable]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
        public Rectangle(Vector2 position, Vector2 size) : this((int)position.X, (int)position.Y, (int)size.X, (int)size.Y) { }

        public int Left => X;
        public int Right => X + Width;
        public int Top => Y;
        public int Bottom => Y + Height;
        public Vector2I Center => new Vector2I(X + Width / 2, Y + Height / 2);

        public Vector2I Size
        {
            get => new Vector2I(Width, Height);
            set { Width = value.X; Height = value.Y; }
        }

        public bool Contains(int x, int y) => x >= X && x < X + Width && y >= Y && y < Y + Height;
        public bool Contains(Vector2I point) => Contains(point.X, point.Y);
        public bool Contains(Rectangle r) => r.X >= X && r.Y >= Y && r.Right <= Right && r.Bottom <= Bottom;
        public bool Intersects(Rectangle r) => r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom;

        public static bool operator ==(Rectangle a, Rectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);
        public bool Equals(Rectangle other) => this == other;
        public override bool Equals(object obj) => obj is Rectangle r && this == r;
        public override int GetHashCode() => ((X * 397 ^ Y) * 397 ^ Width) * 397 ^ Height;
        public override string ToString() => "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}";
    }

    [Serializable]
    public struct RectangleF : IEquatable<RectangleF>
    {
        public Vector2 Position;
        public Vector2 Size;

        public RectangleF(float x, float y, float width, float height) { Position = new Vector2(x, y); Size = new Vector2(width, height); }
        public RectangleF(Vector2 position, Vector2 size) { Position = position; Size = size; }

        [XmlIgnore] public float X { get => Position.X; set => Position.X = value; }
        [XmlIgnore] public float Y { get => Position.Y; set => Position.Y = value; }
        [XmlIgnore] public float Width { get => Size.X; set => Size.X = value; }
        [XmlIgnore] public float Height { get => Size.Y; set => Size.Y = value; }
        public float Left => Position.X;
        public float Right => Position.X + Size.X;
        public float Top => Position.Y;
        public float Bottom => Position.Y + Size.Y;
        public Vector2 Center => Position + Size / 2;

        public bool Contains(float x, float y) => x >= X && x < Right && y >= Y && y < Bottom;
        public bool Contains(Vector2 point) => Contains(point.X, point.Y);
        public bool Intersects(RectangleF r) => r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom;

        public static bool operator ==(RectangleF a, RectangleF b) => a.Position == b.Position && a.Size == b.Size;
        public static bool operator !=(RectangleF a, RectangleF b) => !(a == b);
        public bool Equals(RectangleF other) => this == other;
        public override bool Equals(object obj) => obj is RectangleF r && this == r;
        public override int GetHashCode() => Position.GetHashCode() * 397 ^ Size.GetHashCode();
        public override string ToString() => "{Position:" + Position + " Size:" + Size + "}";
    }
}
