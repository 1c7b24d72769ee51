/*
 * Draws a horizontal compass strip for the local character on a planet, with tick marks, kingdom
 * names for the neighbouring cube faces, cardinal and intercardinal points, and nearby waypoints.
 * Each frame Update works out which planet cube face the character is on. When that face changes
 * it rebuilds the kingdom waypoints, sizes the strip from their names and gathers the element
 * list, and it regathers every 60 updates. UpdateWaypointAngles then recomputes a planet-local
 * orientation and each element's bearing and sorts the list. Draw reads that sorted list,
 * binary-searches the visible bearing range and queues sprites that are flushed in one Issue call;
 * m_face of -1 means there is nothing to draw.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Medieval.Definitions.GUI;
using Medieval.Definitions.GUI.Hud;
using Medieval.Entities.Components;
using Medieval.GameSystems;
using Medieval.GUI.Helpers;
using ObjectBuilders.Definitions;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Utility;
using VRage;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Logging;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.GUI.Hud
{
    public class MyGuiControlCompass : Sandbox.Graphics.GUI.MyGuiControlBase
    {
        /// <summary>
        /// Pairs a waypoint with its current bearing and its cached label and label size; being
        /// comparable lets m_elements be sorted by bearing and binary-searched.
        /// </summary>
        private class CompassElement : IComparable<CompassElement>
        {
            /// <summary>
            /// Bearing in degrees from Atan2, within -180..180, or NaN when the waypoint is too
            /// close to give a direction; kingdom elements keep the fixed values GatherElements
            /// gives them.
            /// </summary>
            public double Position;
            public readonly MyWaypoint Waypoint;
            public readonly string Text;
            public Vector2 Size;

            public CompassElement(double position, MyWaypoint waypoint, ref Style style)
            {
                this.Position = position;
                this.Waypoint = waypoint;
                // The label is truncated once here with the style current at gather time, so a
                // later SetTagStyle only shows after the next GatherElements.
                this.Text = GetText(waypoint, ref style);
            }

            public void CalcSize(MyStringHash font, float scale)
            {
                this.Size = MyFontHelper.MeasureString(font, this.Text, scale);
            }

            /// <summary>
            /// NaN bearings sort before every number, so after Sort all NaN elements sit at the
            /// front; otherwise the sign of the difference decides, e.g. 30 against -45 gives
            /// Sign(75) = 1.
            /// </summary>
            public int CompareTo(CompassElement other)
            {
                bool thisIsNaN = double.IsNaN(this.Position), otherIsNaN = double.IsNaN(other.Position);
                if (thisIsNaN && !otherIsNaN) return -1;
                if (!thisIsNaN && otherIsNaN) return 1;
                if (thisIsNaN) return 0;
                return Math.Sign(this.Position - other.Position);
            }

            /// <summary>
            /// Predicate for the binary search: true when the given bearing is strictly greater
            /// than the element's, or when only the element is NaN. On the sorted list it holds for
            /// a leading run and fails for the rest, e.g. bearing 10 over [NaN, -100, 0, 50] gives
            /// true, true, true, false; a NaN bearing gives false everywhere.
            /// </summary>
            public static bool ComparePosition(double position, CompassElement other)
            {
                bool thisIsNaN = double.IsNaN(position), otherIsNaN = double.IsNaN(other.Position);
                if (thisIsNaN && !otherIsNaN) return false;
                if (!thisIsNaN && otherIsNaN) return true;
                if (thisIsNaN) return false;
                return position - other.Position > 0;
            }

            public override string ToString()
            {
                return this.Text;
            }
        }

        /// <summary>
        /// Per-tag display settings; a tag with no entry yields the default struct, with the zero
        /// enum value, MaxChars 0 (no truncation) and no ellipsis.
        /// </summary>
        private struct Style
        {
            public MyCompassWaypointStyle Position;
            public int MaxChars;
            public bool Ellipsis;
        }

        /// <summary>
        /// Scratch builder reused by GetText for every label; ToString copies the text out before
        /// the next reuse clears it.
        /// </summary>
        private static readonly StringBuilder s_stringBuilder = new StringBuilder();

        public MyCompassDefinition Definition { get; private set; }
        /// <summary> The compass texture. </summary>
        public string BackgroundTexture;
        /// <summary>
        /// Normalized screen Y of the strip, to which m_padding is added wherever the strip centre
        /// is computed; the constructor overwrites it from the definition.
        /// </summary>
        public float VerticalOffset = 0.065f;
        public MyStringHash Font = MyGuiConstants.DEFAULT_FONT;
        /// <summary>
        /// Half the visible span in degrees: ticks and elements are drawn from the heading minus
        /// this to the heading plus this, and they fade to zero alpha at those edges.
        /// </summary>
        public float WidthDegrees = 100;
        /// <summary> Degrees between each tick on the compass. </summary>
        private readonly int DegreeSteps = 10;
        public float FontSize = 1.100f;
        public float MaxWaypointDistance;
        public bool DrawCardinals = true;
        public bool DrawKingdoms = true;
        /// <summary>
        /// When set, UpdateWaypointAngles draws a persistent debug arrow from the player to every
        /// non-kingdom waypoint.
        /// </summary>
        public static bool EnabledDebugDraw = false;
        /// <summary> World distance within which waypoints are gathered for the compass. </summary>
        public double CompassWaypointRange = 2000;

        /// <summary>
        /// Collects every sprite and string queued during Draw; Draw flushes it with Issue at the
        /// end.
        /// </summary>
        private readonly MySpriteDrawQueue m_draw = new MySpriteDrawQueue();

        /// <summary> Width of the compass in the interface's logic metrics. </summary>
        private readonly float m_width;
        /// <summary> Width between compass steps in the interface's logic metrics. </summary>
        private readonly float m_stepWidth;
        /// <summary> Pixels in the compass width equal to one real world degree. </summary>
        private readonly float m_pixelsPerDegree;
        /// <summary> Vertical padding around the compass bar in the interface's logic metrics. </summary>
        private readonly float m_padding;

        /// <summary> The current lookat returning the player's horizontal angle relative to the planet.
        /// The upVector is the planet's geometric up; the playerPosition is the player's relative position. </summary>
        private QuaternionD m_orientation;

        /// <summary> Tags for kingdom and cardinal waypoints. </summary>
        private readonly MyStringHash m_kingdomTag, m_cardinalTag, m_cardinalMixedTag;
        /// <summary>
        /// Null when there is no waypoint system or no matching definition; the waypoint factories
        /// then fall back to constructing from the tag alone.
        /// </summary>
        private readonly MyWaypointDefinition m_kingdomDef, m_cardinalDef, m_cardinalMixedDef;
        /// <summary>
        /// Eight points in the order set by the constructor; entries 0 and 1 get planet surface
        /// positions in GatherElements, and entries 2 to 7 are recomputed every update in
        /// UpdateWaypointAngles.
        /// </summary>
        private MyWaypoint[] m_cardinalWaypoints = new MyWaypoint[8];
        /// <summary>
        /// Kingdom waypoints for the four faces next to the current one, rebuilt only when the face
        /// changes.
        /// </summary>
        private MyWaypoint[] m_areaWaypoints = new MyWaypoint[4];
        private readonly Dictionary<MyStringHash, Style> m_stylePerTag = new Dictionary<MyStringHash, Style>();

        /// <summary> List of elements to draw. Ordered by angular distance to make binary search possible. </summary>
        private readonly List<CompassElement> m_elements = new List<CompassElement>();
        /// <summary>
        /// Counts Update calls since the last gather; reaching 60 triggers a regather.
        /// </summary>
        private int m_regatherInterval;
        /// <summary>
        /// Height of the tallest of the four kingdom names at FontSize; it sets the strip height,
        /// icon size and label offsets.
        /// </summary>
        private float m_height;
        private Vector2 m_iconSize;
        private float[] m_nameWidths = new float[4];
        /// <summary>
        /// Current cube face of the character, or -1 when there is no planet or character; -1 makes
        /// Draw and GatherElements do nothing.
        /// </summary>
        private int m_face = -1;

        /// <summary>
        /// Converts the definition's pixel measures into normalized screen fractions by dividing by
        /// GUI_OPTIMAL_SIZE, registers the three tags, loads per-tag styles and creates the eight
        /// cardinal waypoints.
        /// </summary>
        public MyGuiControlCompass(MyCompassDefinition definition) : base()
        {

            Definition = definition;

            this.BackgroundTexture = definition.Texture ?? "Textures/GUI/Compass/compass.png";
            // Example: if this comes to 0.5 of the screen and VisibleRange is 100, one degree is
            // 0.005 wide and a 10-degree step is 0.05.
            this.m_width = this.Definition.Width / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
            this.m_pixelsPerDegree = this.m_width / this.Definition.VisibleRange;
            this.m_stepWidth = this.DegreeSteps * this.m_pixelsPerDegree;
            this.m_padding = this.Definition.Padding / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;

            this.FontSize = Definition.FontSize;
            this.VerticalOffset = Definition.VerticalOffset;

            // Without the system the three tags stay at their default value and the three
            // definitions stay null.
            MyWaypointSystem system = MySession.Static.Components.Get<MyWaypointSystem>();

            if (system != null)
            {
                this.m_kingdomTag = system.TryRegisterWaypointTag("Kingdom", MyTexts.GetString(MyMedievalTexts.Description_KingdomWaypoint));
                this.m_cardinalTag = system.TryRegisterWaypointTag("Cardinal", MyTexts.GetString(MyMedievalTexts.Description_CardinalWaypoint));
                this.m_cardinalMixedTag = system.TryRegisterWaypointTag("CardinalMixed", MyTexts.GetString(MyMedievalTexts.Description_CardinalWaypoint));

                this.m_kingdomDef = MyDefinitionManager.Get<MyWaypointDefinition>(this.m_kingdomTag);
                this.m_cardinalDef = MyDefinitionManager.Get<MyWaypointDefinition>(this.m_cardinalTag);
                this.m_cardinalMixedDef = MyDefinitionManager.Get<MyWaypointDefinition>(this.m_cardinalMixedTag);
            }

            // SetTagStyle writes through the indexer, so a later entry with the same tag replaces
            // an earlier one.
            if (definition.Styles != null)
            {
                foreach (var styleDef in definition.Styles)
                {
                    this.SetTagStyle(MyStringHash.GetOrCompute(styleDef.Tag), styleDef.Style, styleDef.MaxCharacters, styleDef.Ellipsis);
                }
            }

            // Has to follow the tag registration above, because GetCardinalWaypoint reads
            // m_cardinalDef and m_cardinalTag; each name is a text key and Id records the array
            // slot.
            this.m_cardinalWaypoints[0] =
                this.GetCardinalWaypoint("Cardinal_North", 0);
            this.m_cardinalWaypoints[1] =
                this.GetCardinalWaypoint("Cardinal_South", 1);
            this.m_cardinalWaypoints[2] =
                this.GetCardinalWaypoint("Cardinal_East", 2);
            this.m_cardinalWaypoints[3] =
                this.GetCardinalWaypoint("Cardinal_West", 3);
            this.m_cardinalWaypoints[4] =
        this.GetCardinalWaypoint("CompassCardinal_NorthEast", 4);
            this.m_cardinalWaypoints[5] =
                this.GetCardinalWaypoint("CompassCardinal_SouthEast", 5);
            this.m_cardinalWaypoints[6] =
                this.GetCardinalWaypoint("CompassCardinal_SouthWest", 6);
            this.m_cardinalWaypoints[7] =
this.GetCardinalWaypoint("CompassCardinal_NorthWest", 7);
        }

        public override void Update()
        {
            base.Update();

            if (!this.Enabled)
                return;

            // Setting m_face to -1 hides the compass and makes the next valid frame count as a
            // face change, which forces a full rebuild.
            MyPlanet planet = MyGuiScreenHudMedieval.Planet;
            if (planet == null)
            {
                this.m_face = -1;
                return;
            }

            MyEntity entity = MySession.Static.LocalCharacter;
            if (entity == null)
            {
                this.m_face = -1;
                return;
            }
            
            // Planet-relative position, so the cube face is found relative to the planet centre.
            Vector3D localPosition = entity.PositionComp.GetPosition() - planet.WorldMatrix.Translation;
            int newFace = MyEnvironmentCubemapHelper.FindCubeFace(ref localPosition);
            // Only update name markings and orientation if the player has switched cubes.
            if (newFace != this.m_face)
            {
                // Neighbour directions are stored in the order 0, 3, 1, 2; GatherElements places
                // array entries at -180, -90, 0 and 90 degrees, so this order decides which
                // neighbour shows at which bearing.
                this.m_areaWaypoints[0] = this.GetKingdomWaypoint(newFace, 0);
                this.m_areaWaypoints[1] = this.GetKingdomWaypoint(newFace, 3);
                this.m_areaWaypoints[2] = this.GetKingdomWaypoint(newFace, 1);
                this.m_areaWaypoints[3] = this.GetKingdomWaypoint(newFace, 2);

                // Reset so the loop can take the maximum height afresh for the new set of names.
                this.m_height = 0;
                for (int i = 0; i < 4; ++i)
                {
                    Vector2 nameSize = MyFontHelper.MeasureString(this.Font, new StringBuilder(this.m_areaWaypoints[i].Name), this.FontSize);
                    if (nameSize.Y > this.m_height)
                        this.m_height = nameSize.Y;

                    this.m_nameWidths[i] = nameSize.X;
                }

                this.m_face = newFace;
                // Icons are three quarters as wide as tall, e.g. a name height of 0.04 gives 0.03
                // by 0.04.
                this.m_iconSize = new Vector2(this.m_height / 1.3333334f, this.m_height);

                // m_face must already hold the new face here, because GatherElements returns early
                // while it is -1.
                this.GatherElements();
                this.m_regatherInterval = 0;
            }

            // Regather the elements to show every second in case new kingdoms and waypoints have been discovered.
            this.m_regatherInterval++;
            // After a face change the counter restarts at 0 and is incremented to 1 in the same
            // frame, so the next timed regather comes 59 updates later.
            if (this.m_regatherInterval >= 60)
            {
                this.GatherElements();
                this.m_regatherInterval = 0;
            }

            // Runs every frame because bearings change whenever the character moves or turns.
            this.UpdateWaypointAngles();
        }

        /// <summary>
        /// Builds a kingdom waypoint named after the face lying in the given direction from the
        /// given face.
        /// </summary>
        private MyWaypoint GetKingdomWaypoint(int face, int direction)
        {
            if (this.m_kingdomDef != null)
                return new MyWaypoint(GetFaceName(MyEnvironmentCubemapHelper.GetNeighbouringFace(face, direction)), this.m_kingdomDef);
            else
                return new MyWaypoint(GetFaceName(MyEnvironmentCubemapHelper.GetNeighbouringFace(face, direction)), this.m_kingdomTag);
        }
        
        private MyWaypoint GetCardinalWaypoint(string name, int id)
        {
            if (this.m_cardinalDef != null)
                return new MyWaypoint(MyTexts.GetString(name), this.m_cardinalDef) { Id = id };
            else
                return new MyWaypoint(MyTexts.GetString(name), this.m_cardinalTag) { Id = id };
        }

        /// <summary>
        /// The face index selects a text key from the kingdom name table, which is then localized.
        /// </summary>
        private string GetFaceName(int face)
        {
            return MyTexts.GetString(MyPlanetAreasComponent.KingdomNames[face]);
        }

        /// <summary>
        /// Draw order is frame, then ticks and elements, then one Issue that submits everything
        /// queued this frame.
        /// </summary>
        public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
        {
            if (!this.Enabled || this.m_face == -1)
                return;
            this.DrawFrame(transitionAlpha);

            // Theoretically we could skip doing all the raycasts and stuff if the bar is inactive but non-faded.
            this.DrawMarkers(this.Alpha * transitionAlpha);

            this.m_draw.Issue(true);
        }

        /// <summary>
        /// The background is stretched to the name height plus padding on both sides and drawn at
        /// depth -1, and the top and bottom edges are centred on its borders; e.g. m_height 0.04
        /// and padding 0.01 give a 0.06-tall strip whose edges sit 0.03 above and below its centre.
        /// </summary>
        private void DrawFrame(float alpha)
        {
            Color tint = new Color(1f, 1f, 1f, this.Alpha * alpha);
            float totalHeight = this.m_height + this.m_padding * 2f;
            float height = this.VerticalOffset + this.m_padding;
            float drawPosTop = height - totalHeight / 2f;
            float drawPosBot = height + totalHeight / 2f;
            this.DrawWithScale(new Vector2(0.5f, height), tint, ref this.Definition.Background, totalHeight, -1f);
            this.DrawWithScale(new Vector2(0.5f, drawPosTop), tint, ref this.Definition.Top);
            this.DrawWithScale(new Vector2(0.5f, drawPosBot), tint, ref this.Definition.Bottom);
        }

        /// <summary>
        /// Example: a 200x10 source with a definition width of 800 is scaled by 4 to 40 pixels
        /// high, then divided by the optimal screen height.
        /// </summary>
        private void DrawWithScale(Vector2 posNormalized, Color color, ref Rectangle source)
        {
            // Scale the height by the ratio of the document size to the source png size.
            // This way the device-independent length of everything is stored in the xml.
            float height = source.Height * (this.Definition.Width / source.Width) / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
            this.DrawWithScale(posNormalized, color, ref source, height, 2f);
        }

        /// <summary>
        /// posNormalized is the sprite centre, and every frame sprite is m_width wide; an empty
        /// source rectangle draws nothing.
        /// </summary>
        private void DrawWithScale(Vector2 posNormalized, Color color, ref Rectangle source, float height, float depth = 0)
        {
            if (source.Width <= 0 || source.Height <= 0)
                return;
            MyDrawTextureCommand spriteDraw = this.m_draw.DrawSpriteNormalized(this.BackgroundTexture, posNormalized - new Vector2(m_width / 2, height / 2), new Vector2(this.m_width, height));
            spriteDraw.SourceRectangle(source).Color(color);
            spriteDraw.Depth(depth);
        }

        /// <summary>
        /// Rotates the character's forward vector into the planet-local frame from
        /// UpdateWaypointAngles, where Atan2(Z, X) gives the heading in degrees. It draws a tick
        /// every DegreeSteps across the visible span, then the elements whose bearings fall inside
        /// it.
        /// </summary>
        private void DrawMarkers(float alpha)
        {
            // Return if the player is dead.
            MyEntity entity = MySession.Static.LocalCharacter;
            if (entity == null)
                return;

            float height = this.VerticalOffset + this.m_padding;

            Vector3D playerPosition = entity.PositionComp.WorldMatrix.Forward;
            playerPosition = Vector3D.Transform(playerPosition, this.m_orientation);
            
            double playerAngle = MathHelper.ToDegrees(Math.Atan2(playerPosition.Z, playerPosition.X));

            // The x-coordinate on-screen to begin drawing compass markers.
            float startX = 0.5f - this.WidthDegrees * this.m_stepWidth / this.DegreeSteps + (float)(playerAngle / this.DegreeSteps - Math.Floor(playerAngle / this.DegreeSteps)) * this.m_stepWidth;
            // Continuing that example, floor(-63 / 10) = -7 and floor(137 / 10) = 13, so 21 ticks
            // are drawn.
            int startAngle = (int)Math.Floor((playerAngle - this.WidthDegrees) / this.DegreeSteps);
            int stopAngle = (int)Math.Floor((playerAngle + this.WidthDegrees) / this.DegreeSteps);

            for (int i = stopAngle; i >= startAngle; --i)
            {
                Vector2 drawPos = new Vector2(startX, height);
                // The fade is 1 at screen centre and falls along a sine to 0 at WidthDegrees from
                // centre: offset ratio 0 gives sin(0.5π) = 1 → 1, and ratio 1 gives sin(1.5π) = -1
                // → 0.
                double distance = (Math.Sin((Math.Abs(startX - 0.5) / (this.WidthDegrees / this.DegreeSteps * this.m_stepWidth) + 0.5) * Math.PI) + 1) * 0.5;
                Vector2 halfSize = this.m_iconSize;
                m_draw.DrawSpriteNormalized(this.BackgroundTexture, drawPos - halfSize / 2, halfSize).SourceRectangle(this.Definition.Marker).Alpha(alpha * (float)distance);
                startX += this.m_stepWidth;
            }

            // Both window edges are wrapped into (-180, 180); e.g. heading -120 with span 100
            // gives a left edge of -220, wrapped to 140, and a right edge of -20.
            double angleLeft = playerAngle - this.WidthDegrees;
            if (angleLeft <= -180)
                angleLeft = angleLeft + 360;

            double angleRight = playerAngle + this.WidthDegrees;
            if (angleRight >= 180)
                angleRight = angleRight - 360;

            // Boundary indices in the sorted list; the elements from startAngle up to stopAngle -
            // 1 lie inside the window.
            startAngle = ListExtensions.BinaryIntervalSearch(this.m_elements, x => CompassElement.ComparePosition(angleLeft, x));
            stopAngle = ListExtensions.BinaryIntervalSearch(this.m_elements, x => CompassElement.ComparePosition(angleRight, x));

            // If angleLeft > angleRight, the range loops around 180 degrees and the tail of the elements array should be drawn.
            if (stopAngle < startAngle)
            {

                // In the wrapped case the window covers both ends of the list: indices below
                // stopAngle here, then startAngle to the end in the loop below.
                for (int i = stopAngle -1; i >= 0; --i)
                {
                    DrawElement(playerAngle, i);
                }

                stopAngle = this.m_elements.Count;
            }

            for (int i = stopAngle - 1; i >= startAngle; --i)
            {
                DrawElement(playerAngle, i); 
            }

        }

        /// <summary>
        /// angularOffset is the player's heading. The element's bearing relative to it is wrapped
        /// into -180..180, e.g. heading 170 and element -170 give 340, then -20, which places it at
        /// 0.5 + offset times m_pixelsPerDegree on screen.
        /// </summary>
        private void DrawElement(double angularOffset, int index)
        {
            CompassElement element = this.m_elements[index];
            // NaN marks a waypoint practically at the player's position, which has no bearing to
            // show.
            if (double.IsNaN(element.Position))
                return;
            double elementRelativePosition = angularOffset - element.Position;
            if (elementRelativePosition < -180)
                elementRelativePosition += 360;
            if (elementRelativePosition > 180)
                elementRelativePosition -= 360;
            // Same fade as the ticks: 1 when the element is straight ahead, 0 at WidthDegrees
            // either side; it also sets the sprite depth.
            double distance = (Math.Sin((elementRelativePosition / this.WidthDegrees + 0.5) * Math.PI) + 1) * 0.5;

            Color color = element.Waypoint.Color;
            color.A = (byte)(color.A * distance * this.Alpha);
            double startX = elementRelativePosition * this.m_pixelsPerDegree + 0.5f;
            Vector2 drawPos = new Vector2((float)startX, this.VerticalOffset + this.m_padding);

            Style style;
            // Tags with no style get the default struct, so such labels are not truncated.
            this.m_stylePerTag.TryGetValue(element.Waypoint.Tag, out style);

            bool drewIcon = false;
            if (element.Waypoint.Icon != null)
            {
                this.m_draw.DrawSpriteNormalized(element.Waypoint.Icon, drawPos - this.m_iconSize / 2, this.m_iconSize).Color(color).Depth((float)distance);
                drewIcon = true;
            }

            // The label is skipped for IconOnly or empty text; Above and Below move it a name
            // height plus padding off the strip and draw an arrow only when there is no icon,
            // while other styles leave it on the strip centre.
            if (style.Position != MyCompassWaypointStyle.IconOnly && !string.IsNullOrEmpty(element.Text))
            {
                switch (style.Position)
                {
                    case MyCompassWaypointStyle.Above:
                        if (!drewIcon)
                        {
                            this.DrawArrow(color, drawPos.X, drawPos.Y - this.m_height / 2f, true);
                        }
                        drawPos.Y -= this.m_height + this.m_padding;
                        break;
                    case MyCompassWaypointStyle.Below:
                        if (!drewIcon)
                        {
                            this.DrawArrow(color, drawPos.X, drawPos.Y + this.m_height / 2f, false);
                        }
                        drawPos.Y += this.m_height + this.m_padding;
                        break;
                }

                // This multiplies the already faded alpha again, so a label ends at A·d³·Alpha²;
                // e.g. d = 0.5 and Alpha 1 give the icon A×0.5 and the label A×0.125.
                color.A = (byte)(color.A * distance * distance * this.Alpha);
                this.DrawTextShadow(element.Size, drawPos, (float)(distance * distance * this.Alpha), (float)distance);
                // The font scale runs from 0.6×FontSize at the edges to FontSize at centre; d =
                // 0.5 gives 0.8×FontSize.
                this.m_draw.DrawStringNormalized(element.Text, drawPos, false).Font(this.Font).Scale((float)(this.FontSize * (distance * 0.4f + 0.6f))).Color(color).Depth((float)distance);
            }
        }

        /// <summary>
        /// Draws the arrow sprite at icon size, with its origin at the centre of the arrow source
        /// rectangle; invert reverses the sprite's right vector and is used for labels above the
        /// strip.
        /// </summary>
        private void DrawArrow(Color color, float x, float y, bool invert = false)
        {
            Vector2 origin = (Vector2)(Definition.Arrow.Size + 1) / 2;
            MyDrawTextureCommand spriteDraw = this.m_draw.DrawSpriteNormalized(this.BackgroundTexture, new Vector2(x, y), this.m_iconSize);
            spriteDraw.SourceRectangle(this.Definition.Arrow).Color(color);
            spriteDraw.RightVector(invert ? -Vector2.UnitX : Vector2.UnitX).Origin(origin).Depth(10);
        }

        /// <summary>
        /// Three-slice shadow: both end caps keep their source aspect at the shadow height and the
        /// middle slice stretches to fill the rest. The shadow reaches MajorShadowPadding past the
        /// left and top of the text and MinorShadowPadding past the right and bottom; e.g. a height
        /// of 0.05 with a 20x40 cap gives a cap width of 0.025.
        /// </summary>
        public void DrawTextShadow(Vector2 size, Vector2 position, float alpha, float depth)
        {
            Rectangle[] shadowSlices = this.Definition.ShadowSlices;

            Vector2 drawPos = position - size / 2f;
            size += this.Definition.MajorShadowPadding + this.Definition.MinorShadowPadding;
            drawPos -= this.Definition.MajorShadowPadding;

            // Keep the shadow's vertical padding even while stretching it horizontally.
            float slice1Width = size.Y / shadowSlices[0].Height * shadowSlices[0].Width;
            float slice3Width = size.Y / shadowSlices[2].Height * shadowSlices[2].Width;
            float slice2Width = size.X - slice1Width - slice3Width;

            this.m_draw.DrawSpriteNormalized(BackgroundTexture, drawPos, new Vector2(slice1Width, size.Y)).SourceRectangle(shadowSlices[0]).Alpha(alpha).Depth(depth);
            drawPos.X += slice1Width;
            this.m_draw.DrawSpriteNormalized(BackgroundTexture, drawPos, new Vector2(slice2Width, size.Y)).SourceRectangle(shadowSlices[1]).Alpha(alpha).Depth(depth);
            drawPos.X += slice2Width;
            this.m_draw.DrawSpriteNormalized(BackgroundTexture, drawPos, new Vector2(slice3Width, size.Y)).SourceRectangle(shadowSlices[2]).Alpha(alpha).Depth(depth);
        }

        /// <summary>
        /// Rebuilds m_elements in this order: kingdoms at fixed bearings, the eight cardinals, then
        /// waypoints in range, and then measures every label. Non-kingdom bearings stay 0 and the
        /// list is unsorted until UpdateWaypointAngles runs, which Update does in the same frame.
        /// </summary>
        public void GatherElements()
        {
            if (this.m_face == -1)
                return;

            this.m_elements.Clear();

            if (this.DrawKingdoms)
            {
                Style drawStyle;
                // With no kingdom style registered, the default struct is used.
                this.m_stylePerTag.TryGetValue(this.m_kingdomTag, out drawStyle);

                // Must make sure waypoints are ordered by angular position.
                double position = -180;
                for (int i = 0; i < this.m_areaWaypoints.Length; ++i)
                {
                    this.m_elements.Add(new CompassElement(position, this.m_areaWaypoints[i], ref drawStyle));
                    position += 90;
                }
            }

            if (this.DrawCardinals)
            {
                Style cardinalStyle;
                Style cardinalMixedStyle;
                this.m_stylePerTag.TryGetValue(this.m_cardinalTag, out cardinalStyle);
                this.m_stylePerTag.TryGetValue(this.m_cardinalMixedTag, out cardinalMixedStyle);

                // Must make sure waypoints are ordered by angular position.
                for (int i = 0; i < this.m_cardinalWaypoints.Length; ++i)
                {
                    // The four main points use the cardinal style and the four diagonals use the
                    // mixed style.
                    if (i <= 3)
                        this.m_elements.Add(new CompassElement(0, this.m_cardinalWaypoints[i], ref cardinalStyle));
                    else
                        this.m_elements.Add(new CompassElement(0, this.m_cardinalWaypoints[i], ref cardinalMixedStyle));

                }

                // North and south are fixed to the surface points nearest the planet's local up
                // and down axes, in the same planet-relative space as the character position.
                this.m_cardinalWaypoints[0].Position = MyGuiScreenHudMedieval.Planet.GetClosestSurfacePointLocal(Vector3.Up);
                this.m_cardinalWaypoints[1].Position = MyGuiScreenHudMedieval.Planet.GetClosestSurfacePointLocal(Vector3.Down);
            }

            // Other waypoints are gathered only when the HUD has a waypoint source.
            if (MyGuiScreenHudMedieval.Waypoints != null)
            {

                MyEntity entity = MySession.Static.LocalCharacter;
                if (entity == null)
                    return;

                Vector3D planetPosition = MyGuiScreenHudMedieval.Planet.PositionComp.GetPosition();
                Vector3D relativePos = entity.PositionComp.GetPosition() - planetPosition;
                var waypoints = MyGuiScreenHudMedieval.Waypoints.GetInRange(MySession.Static.LocalIdentityId,
                    relativePos, this.CompassWaypointRange);

                foreach (MyWaypoint waypoint in waypoints)
                {
                    Style style;
                    // Tags styled Hide are left out; tags with no style are still added with the
                    // default struct.
                    if (this.m_stylePerTag.TryGetValue(waypoint.Tag, out style))
                        if (style.Position == MyCompassWaypointStyle.Hide)
                            continue;

                    this.m_elements.Add(new CompassElement(0, waypoint, ref style));
                }
            }

            // Size is measured here so DrawTextShadow can fit the shadow to each label.
            for (int i = 0; i < this.m_elements.Count; ++i)
            {
                this.m_elements[i].CalcSize(this.Font, this.FontSize);
            }
        }

        /// <summary>
        /// Truncates only when MaxChars is positive and shorter than the name; e.g. "Riverford"
        /// with MaxChars 5 and an ellipsis gives "River…", while MaxChars 0 keeps the full name.
        /// </summary>
        private static string GetText(MyWaypoint waypoint, ref Style style)
        {
            StringBuilder builder = s_stringBuilder;
            builder.Clear();
            if (style.MaxChars > 0 && style.MaxChars < waypoint.Name.Length)
            {
                builder.Append(waypoint.Name, 0, style.MaxChars);
                if (style.Ellipsis) builder.Append('…');
            }
            else builder.Append(waypoint.Name);
            return builder.ToString();
        }

        /// <summary>
        /// Rebuilds the planet-local orientation from the face's right axis and the radial
        /// direction from the planet centre to the character. It then moves the derived cardinal
        /// points, sets every non-kingdom element's bearing and sorts the list for the binary
        /// search in DrawMarkers.
        /// </summary>
        public void UpdateWaypointAngles()
        {
            // Return if the player is dead.
            MyEntity entity = MySession.Static.LocalCharacter;
            if (entity == null)
                return;

            Vector3D planetPosition = MyGuiScreenHudMedieval.Planet.PositionComp.GetPosition();
            Vector3D relativePos = entity.PositionComp.GetPosition() - planetPosition;

            Vector3D forward, up;
            MyEnvironmentCubemapHelper.GetForwardUp((Base6Directions.Direction)(byte)this.m_face, out forward, out up);
            Vector3D right = Vector3D.Cross(up, forward);
            forward = Vector3D.Normalize(relativePos);
            // The quaternion gives the radial direction its Y axis, so its X–Z plane is the local
            // horizontal; Conjugate inverts the rotation, so Transform expresses world directions
            // in that frame.
            up = -Vector3D.Normalize(Vector3D.Cross(right, forward));
            this.m_orientation = QuaternionD.CreateFromForwardUp(up, -forward);
            this.m_orientation.Conjugate();
            
            // During planetary revolution cardinal directions must dynamically update.
            if (this.DrawCardinals)
            {
                // North
                Vector3D posLocal = this.m_cardinalWaypoints[0].Position + planetPosition;
                
                // A plane through the character, normal to the radial direction; projecting the
                // north point onto it gives north along the local horizontal.
                var distancePlane = new PlaneD(relativePos + planetPosition, forward);
                Vector3D projectedN = distancePlane.ProjectPoint(ref posLocal) - (relativePos + planetPosition);
                projectedN.Normalize();

                // Entries 2 and 3 are placed one unit from the character on either side, along the
                // horizontal perpendicular to north.
                Vector3D west = relativePos - Vector3D.Cross(forward, projectedN);
                Vector3D east = relativePos + Vector3D.Cross(forward, projectedN);
                this.m_cardinalWaypoints[2].Position = west;
                this.m_cardinalWaypoints[3].Position = east;

                // The diagonals are unit offsets halfway between the north–south and side
                // directions; their length squared is 1, so they always pass the 0.1 closeness
                // check below.
                this.m_cardinalWaypoints[4].Position = relativePos + Vector3D.Normalize(projectedN - Vector3D.Cross(forward, projectedN));
                this.m_cardinalWaypoints[5].Position = relativePos + Vector3D.Normalize((-projectedN) - Vector3D.Cross(forward, projectedN));
                this.m_cardinalWaypoints[6].Position = relativePos + Vector3D.Normalize((-projectedN) + Vector3D.Cross(forward, projectedN));
                this.m_cardinalWaypoints[7].Position = relativePos + Vector3D.Normalize(projectedN + Vector3D.Cross(forward, projectedN));
                
            }

            int count = this.m_elements.Count;
            // The loop runs to Count rather than to the array's length.
            CompassElement[] elements = this.m_elements.GetInternalArray();
            for (int i = 0; i < count; ++i)
            {
                MyWaypoint waypoint = elements[i].Waypoint;
                
                // Kingdom elements keep the fixed bearings set in GatherElements.
                if (waypoint.Tag == this.m_kingdomTag)
                    continue;

                Vector3D target = waypoint.Position;

                if (EnabledDebugDraw) MyRenderProxy.DebugDrawArrow3D(relativePos + planetPosition, target + planetPosition, Color.Orange, Color.Red, persistent: true, lineToHeadRatio : 0.1);

                // Direction will be small indeed for waypoints at the player's head.
                Vector3D direction = target - relativePos;
                direction = Vector3D.Transform(direction, this.m_orientation);
                double result;
                // Offsets shorter than about 0.32 (length squared under 0.1) give NaN, which sorts
                // to the front and is skipped by DrawElement.
                if (direction.LengthSquared() < 0.1)
                {
                    result = double.NaN;
                }
                else
                {
                    result = MathHelper.ToDegrees(Math.Atan2(direction.Z, direction.X));
                    // Logged in case Atan2 still returns NaN, for example from NaN components in
                    // the position.
                    if (double.IsNaN(result))
                        MyLog.Default.Error("Waypoint {0} failed to produce an angle. Direction was {1}, worldPosition {2}.", elements[i].Waypoint.Name, direction, elements[i].Waypoint.Position);
                }
                elements[i].Position = result;
            }

            // Restores ascending bearing order, with NaN first, which the binary searches in
            // DrawMarkers rely on.
            this.m_elements.Sort();
        }

        /// <summary>
        /// Adds or replaces a tag's style; labels already gathered keep their old text until the
        /// next GatherElements.
        /// </summary>
        public void SetTagStyle(MyStringHash tag, MyCompassWaypointStyle style, int maxChars, bool ellipsis)
        {
            this.m_stylePerTag[tag] = new Style
            {
                Position = style,
                MaxChars = maxChars,
                Ellipsis = ellipsis,
            };
        }
    }
}
