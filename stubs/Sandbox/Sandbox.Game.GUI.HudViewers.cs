// Stand-in for the engine's Sandbox.Game.GUI.HudViewers: a HUD marker's font, colour and distances kept as data, and the marker renderer, which keeps the location markers it would draw and the quads asked for; nothing is drawn.
using System.Collections.Generic;
using Sandbox.Game.Gui;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.GUI.HudViewers
{
    public class MyMarkerStyle
    {
        public MyStringHash Font;
        public Color Color;
        public float TextScale;
        public float Scale;

        public MyMarkerStyle(MyStringHash font, Color color, float textScale, float scale)
        {
            Font = font;
            Color = color;
            TextScale = textScale;
            Scale = scale;
        }
    }

    public class MyHudMarkerRenderBase
    {
        public struct TexturedQuad
        {
            public string Texture;
            public Vector2 Position;
            public Vector2 Up;
            public Color Color;
            public float HalfWidth;
            public float HalfHeight;
        }

        private readonly List<TexturedQuad> m_quads = new List<TexturedQuad>();
        private readonly List<KeyValuePair<MyEntity, MyMarkerStyle>> m_markers = new List<KeyValuePair<MyEntity, MyMarkerStyle>>();
        private readonly MyMarkerStyle m_defaultStyle = new MyMarkerStyle(MyStringHash.GetOrCompute("White"), Color.White, 1f, 1f);

        public MyHudMarkerRenderBase(MyGuiScreenHudBase hudScreen) => HudScreen = hudScreen;

        public MyGuiScreenHudBase HudScreen { get; }
        public IReadOnlyList<TexturedQuad> Quads => m_quads;
        public IReadOnlyList<KeyValuePair<MyEntity, MyMarkerStyle>> DrawnMarkers => m_markers;

        public virtual void Update() { }

        public virtual void Draw()
        {
            m_quads.Clear();
            m_markers.Clear();
        }

        public virtual MyMarkerStyle GetStyleForMarker(MyHudEntityParams hudEntityParams) => m_defaultStyle;

        public void DrawLocationMarkers(MyHudLocationMarkers locationMarkers)
        {
            foreach (var marker in locationMarkers.Markers)
                if (marker.Value != null && (marker.Value.ShouldDraw == null || marker.Value.ShouldDraw()))
                    m_markers.Add(new KeyValuePair<MyEntity, MyMarkerStyle>(marker.Key, GetStyleForMarker(marker.Value)));
        }

        protected void AddTexturedQuad(string texture, Vector2 position, Vector2 upVector, Color color, float halfWidth, float halfHeight)
        {
            m_quads.Add(new TexturedQuad { Texture = texture, Position = position, Up = upVector, Color = color, HalfWidth = halfWidth, HalfHeight = halfHeight });
        }
    }
}
