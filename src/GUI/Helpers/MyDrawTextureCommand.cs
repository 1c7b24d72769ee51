using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.GUI.Helpers
{
    /// <summary>
    /// Pooled sprite command with a fluent setter per field; every setter returns the same instance
    /// for chaining.
    /// </summary>
    public class MyDrawTextureCommand : MySpriteCommandBase
    {
        private string m_texture;
        private Color m_color;
        private Rectangle? m_sourceRectangle;
        private RectangleF m_destinationRectangle;
        private Vector2 m_origin;
        private Vector2 m_rightVector;
        private float m_depth;
        private bool m_waitTillLoaded;

        public MyDrawTextureCommand()
        {
            // Pool instances are created through this constructor, so they start with the same
            // defaults that Return restores.
            Clear();
        }

        public MyDrawTextureCommand Texture(string texture)
        {
            m_texture = texture;
            return this;
        }

        public MyDrawTextureCommand Color(Color color)
        {
            m_color = color;
            return this;
        }

        public MyDrawTextureCommand Alpha(double alpha)
        {
            // Scales the current alpha rather than setting it, so it must come after Color or the
            // value set there replaces it. An alpha of 0.5 on 255 gives 127.
            m_color.A = (byte)(m_color.A * alpha);
            return this;
        }

        /// <param name="sourceRectangle">Selected rectangle from source texture. Null means to draw whole texture.</param>
        public MyDrawTextureCommand SourceRectangle(Rectangle? sourceRectangle)
        {
            m_sourceRectangle = sourceRectangle;
            return this;
        }

        /// <summary>
        /// Setting screenRectangle is mandatory.
        /// </summary>
        /// <param name="destinationRectangle"></param>
        public MyDrawTextureCommand DestinationRectangle(RectangleF destinationRectangle)
        {
            m_destinationRectangle = destinationRectangle;
            return this;
        }

        /// <param name="origin">Offset from beginning of screen coordinates of this texture.</param>
        public MyDrawTextureCommand Origin(Vector2 origin)
        {
            m_origin = origin;
            return this;
        }

        /// <summary>
        /// Vector of increasing u axis, as seen from player. If you want sprite to have usual rotation, 
        /// pass here Vector2.UnitX.
        /// If you want to rotate sprite clockwise, you pass unit vector with somewhat negative Y value.
        /// </summary>
        public MyDrawTextureCommand RightVector(Vector2 rightVector)
        {
            m_rightVector = rightVector;
            return this;
        }

        /// <param name="depth">Z value.</param>
        public MyDrawTextureCommand Depth(float depth)
        {
            m_depth = depth;
            return this;
        }

        public MyDrawTextureCommand WaitTillLoaded(bool waitTillLoaded = true)
        {
            m_waitTillLoaded = waitTillLoaded;
            return this;
        }

        public override float SpriteDepth { get => m_depth; set => m_depth = value; }
        public override Color ColorMask { get => m_color; set => m_color = value; }

        /// <summary>
        /// Draws immediately with the stored fields; no rotation angle is passed, so orientation
        /// comes only from the right vector.
        /// </summary>
        public override void Issue()
        {
            MyRenderProxy.DrawSprite(m_texture, ref m_destinationRectangle, false, ref m_sourceRectangle, m_color, 0f, m_rightVector, ref m_origin, SpriteEffects.None, 0f, m_waitTillLoaded, null, SpriteBatchMode.Default);
        }

        public override void Return()
        {
            // Fields are reset before the instance re-enters the pool, so a later Get never
            // inherits texture, color or depth from a previous draw.
            Clear();
            Return(this);
        }

        /// <summary>
        /// Defaults give an untinted, unrotated sprite at depth 0 that draws the whole texture.
        /// </summary>
        private void Clear()
        {
            m_texture = null;
            m_color = VRageMath.Color.White;
            m_sourceRectangle = null;
            m_destinationRectangle = new RectangleF();
            m_origin = Vector2.Zero;
            m_rightVector = Vector2.UnitX;
            m_depth = 0;
            m_waitTillLoaded = false;
        }
    }
}
