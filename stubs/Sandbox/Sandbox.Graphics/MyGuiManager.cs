// Stand-in for the engine's Sandbox.Graphics: GUI coordinate arithmetic over a fixed 1600x1200 screen (the mouse cursor where the input's mouse is); nothing is drawn.
using System.Text;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Graphics
{
    public static class MyGuiManager
    {
        private static readonly Vector2 ScreenSize = new Vector2(1600f, 1200f);

        // The input's mouse position (in screen pixels) in GUI coordinates.
        public static Vector2 MouseCursorPosition => GetNormalizedCoordinateFromScreenCoordinate(VRage.Input.MyInput.Static.GetMousePosition());
        public static float LanguageTextScale { get; set; } = 1f;

        public static Vector2 GetCoordTopLeftFromAligned(Vector2 position, Vector2 size, MyGuiDrawAlignEnum align)
        {
            switch (align)
            {
                case MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP: return position;
                case MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER: return position - new Vector2(0f, size.Y / 2f);
                case MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM: return position - new Vector2(0f, size.Y);
                case MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP: return position - new Vector2(size.X / 2f, 0f);
                case MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM: return position - new Vector2(size.X / 2f, size.Y);
                case MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP: return position - new Vector2(size.X, 0f);
                case MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER: return position - new Vector2(size.X, size.Y / 2f);
                case MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM: return position - size;
                default: return position - size / 2f;
            }
        }

        // The point of the screen, inset by the offset (in pixels), at the alignment (the bottom left corner for left and bottom).
        public static Vector2 ComputeFullscreenGuiCoordinate(MyGuiDrawAlignEnum alignment, int offsetX = 54, int offsetY = 54)
        {
            var offset = new Vector2(offsetX, offsetY) / ScreenSize;
            return offset - GetCoordTopLeftFromAligned(Vector2.Zero, Vector2.One - 2 * offset, alignment);
        }

        /// <summary>
        /// useFullClientArea is ignored here, where the engine uses it to choose between the safe
        /// GUI area and the full client area. The same holds for fullscreen in
        /// GetScreenCoordinateFromNormalizedCoordinate.
        /// </summary>
        public static Vector2 GetScreenSizeFromNormalizedSize(Vector2 normalizedSize, bool useFullClientArea = false) => normalizedSize * ScreenSize.X;

        public static Vector2 GetNormalizedSizeFromScreenSize(Vector2 screenSize) => screenSize / ScreenSize.X;

        public static Vector2 GetScreenCoordinateFromNormalizedCoordinate(Vector2 normalizedCoord, bool fullscreen = false) => normalizedCoord * ScreenSize;

        public static Vector2 GetNormalizedCoordinateFromScreenCoordinate(Vector2 screenCoord) => screenCoord / ScreenSize;

        public static Vector2 GetNormalizedCoordinateFromScreenCoordinate_FULLSCREEN(Vector2 screenCoord) => screenCoord / ScreenSize;

        public static Vector2 GetHudSize() => new Vector2(1f, ScreenSize.Y / ScreenSize.X);

        public static Vector2 GetMaxMouseCoord() => Vector2.One;

        public static Rectangle GetFullscreenRectangle() => new Rectangle(0, 0, (int)ScreenSize.X, (int)ScreenSize.Y);

        public static Rectangle GetSafeFullscreenRectangle() => GetFullscreenRectangle();

        public static RectangleF GetSafeGuiRectangle() => new RectangleF(Vector2.Zero, Vector2.One);

        /// <summary>
        /// Always 1 in this stub. The engine's safe screen scale follows the actual screen
        /// resolution.
        /// </summary>
        public static float GetSafeScreenScale() => 1f;

        public static void GetSafeHeightFullScreenPictureSize(Vector2 pictureSize, out Rectangle outRect) => outRect = GetFullscreenRectangle();

        /// <summary>
        /// The returned scope does nothing on creation or Dispose, so no scissor rectangle is ever
        /// applied, unlike the engine.
        /// </summary>
        public static System.IDisposable UsingScissorRectangle(ref RectangleF rectangle) => new ScissorScope();

        private sealed class ScissorScope : System.IDisposable
        {
            public void Dispose() { }
        }

        public static void DrawSprite(string texture, Rectangle rectangle, Color color, bool waitTillLoaded = true, bool blend = false) { }

        public static void DrawSprite(string texture, Rectangle rectangle, Vector4 color) { }

        public static void DrawSprite(string texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale) { }

        public static void DrawSprite(string texture, Vector2 normalizedCoord, Vector2 normalizedSize, Color color, MyGuiDrawAlignEnum drawAlign, float rotation = 0f, bool waitTillLoaded = true) { }

        public static void DrawSpriteBatch(string texture, Rectangle rectangle, Color color, bool waitTillLoaded = true) { }

        public static void DrawSpriteBatch(string texture, int x, int y, int width, int height, Color color, bool waitTillLoaded = true) { }

        public static void DrawSpriteBatch(string texture, Vector2 normalizedCoord, Vector2 normalizedSize, Color color, MyGuiDrawAlignEnum drawAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, bool waitTillLoaded = true, bool useFullClientArea = false) { }
    }
}
