/*
 * Draws the medieval HUD's world-space markers on top of the base marker rendering: waypoint
 * icons, and pickup icons over nearby gatherable environment items whose subtype has been
 * registered. Each frame, Draw finds the planet closest to the viewer and uses its gravity to get
 * an "up" direction for each marker. DrawIndicator then fades the icon, shrinks it and lifts it by
 * distance before projecting it to HUD space through TryComputeScreenPoint. The viewer position
 * comes from ActiveWorldMatrix, which prefers the local character when its first-person camera is
 * active. GetStyleForMarker colours entity markers by the diplomatic status between the local
 * identity and the marker's identity.
 */
using System;
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components;
using Sandbox.Definitions;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.Entities;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.HudViewers;
using Sandbox.Game.Gui;
using Sandbox.Game.World;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Engine.Platform.VideoMode;
using Sandbox.Engine.Voxels.Shape;
using VRage.Audio;
using VRage.Game.Entity;
using VRage.Game;
using VRage.Utils;
using VRageMath;
using VRageRender.Messages;
using VRageRender;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;

namespace Medieval.GUI.Hud
{
    public class MyHudMarkerRenderMedieval : MyHudMarkerRenderBase
    {
        /// <summary>
        /// Subtypes of gatherable items that get an indicator; when it is empty, no gatherable is
        /// drawn even if indicators are enabled.
        /// </summary>
        private readonly HashSet<MyStringHash> m_indicatedGatherables = new HashSet<MyStringHash>();

        /// <summary>
        /// Compared against an item definition's type name to pick out gatherable environment
        /// items.
        /// </summary>
        private readonly MyStringHash m_gatherable = MyStringHash.GetOrCompute("Gatherable");

        /// <summary>
        /// One style instance is shared by every GetStyleForMarker call and has its colour
        /// overwritten each time.
        /// </summary>
        private MyMarkerStyle m_markerStyle;

        public bool ShouldDrawGatherableIndicators { get; set; }
        /// <summary>
        /// Exposes the live set rather than a copy, so callers add or remove subtypes directly.
        /// </summary>
        public HashSet<MyStringHash> IndicatedGatherables => m_indicatedGatherables;

        public MyHudMarkerRenderMedieval(MyGuiScreenHudBase hudScreen) : base(hudScreen)
        {
            ShouldDrawGatherableIndicators = false;
            m_markerStyle = new MyMarkerStyle(MyGuiConstants.DEFAULT_FONT, MyHudConstants.MARKER_COLOR_WHITE, 0f, 1f);
        }

        /// <summary>
        /// Base markers are drawn first, then gatherables, then waypoints. The early returns for a
        /// missing planet or gravity provider only skip the waypoints, since that is the last step.
        /// </summary>
        public override void Draw()
        {
            base.Draw();

            if (ShouldDrawGatherableIndicators)
            {
                DrawGatherableIndicators();
            }

            if (MyGuiScreenHudMedieval.Waypoints != null
                && MySector.ActiveCamera != null
                && MySession.Static.LocalCharacter != null)
            {
                Vector3D cameraPosition = ActiveWorldMatrix.Translation;
                MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(cameraPosition);

                if (planet == null)
                {
                    return;
                }

                var gravityProvider = planet.Components.Get<MyGravityProviderComponent>();

                if (gravityProvider == null)
                {
                    return;
                }

                // Waypoints are queried within 25 units of the viewer for the local identity, but
                // DrawIndicator's default 400 squared-distance cutoff still culls any farther than
                // 20 units.
                foreach (var waypoint in MyGuiScreenHudMedieval.Waypoints.GetInRange(MySession.Static.LocalIdentityId, cameraPosition, 25))
                {
                    var gravity = gravityProvider.GetWorldGravity(waypoint.Position);
                    // Up is taken as the opposite of the gravity direction at the waypoint, so the
                    // icon is lifted away from the planet surface.
                    gravity.Normalize();

                    this.DrawIndicator(waypoint.Icon, waypoint.Position, -gravity);
                }
            }
        }

        #region Medieval Indicators
        /// <summary>
        /// Scans the environment sectors that overlap a 20-unit sphere around the viewer. It draws
        /// an indicator for each item that has a model, has the Gatherable type and has a subtype
        /// listed in m_indicatedGatherables.
        /// </summary>
        private void DrawGatherableIndicators()
        {
            MyPlanet closestPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(ActiveWorldMatrix.Translation);
            if (closestPlanet == null)
            {
                return;
            }

            var environment = closestPlanet.Components.Get<MyPlanetEnvironmentComponent>();
            if (environment == null)
                return;

            var gravityProvider = closestPlanet.Components.Get<MyGravityProviderComponent>();
            if (gravityProvider == null)
                return;

            var shape = new MyShapeSphere(ActiveWorldMatrix.Translation, 20);
            // With radius 20, this is 400, which keeps the fade curve in DrawIndicator aligned
            // with the query sphere.
            float distanceSq = shape.Radius * shape.Radius;

            foreach (MyEnvironmentSector sector in environment.GetSectorsInRange(shape))
            {
                if (sector.DataView == null)
                {
                    continue;
                }

                for (int itemIndex = 0; itemIndex < sector.DataView.Items.Count; itemIndex++)
                {
                    ItemInfo itemInfo = sector.DataView.Items[itemIndex];

                    // Items with a model index of -1 are skipped.
                    if (itemInfo.ModelIndex == -1)
                        continue;

                    MyEnvironmentItemDefinition? itemDefinition = sector.Owner.GetItemDefinitionFromIndex(itemInfo.DefinitionIndex);

                    if (itemDefinition == null || itemDefinition.Value.Type.Name != m_gatherable ||
                        !m_indicatedGatherables.Contains(itemDefinition.Value.Subtype))
                        continue;

                    // Item positions are stored relative to their sector, so the sector centre is
                    // added to get a world position.
                    Vector3D position = itemInfo.Position + sector.SectorCenter;
                    Vector3 gravity = gravityProvider.GetWorldGravity(position);
                    gravity.Normalize();

                    // The subtype name is drawn as 3D text only while debug drawing is enabled.
                    DrawIndicator("Textures\\GUI\\Compass\\IconPickup.png", position, -gravity, distanceSq,
                        MyDebugDrawSettings.ENABLE_DEBUG_DRAW ? itemDefinition.Value.Subtype.String : null);
                }
            }
        }
        #endregion

        private void DrawIndicator(string texture, Vector3D position, Vector3D up, float distanceSq = 400,
            string debugText = null)
        {
            Vector3D cameraPos = ActiveWorldMatrix.Translation;
            Vector3D relVector = position - cameraPos;

            if (relVector.LengthSquared() > distanceSq)
            {
                return;
            }

            // With n = d²/r², f = 1 − (1 − n)^4. It is 0 at the viewer and rises toward 1 at the
            // cutoff. For example, at 10 of 20 units, n = 0.25 and f ≈ 1 − 0.316 = 0.684.
            float f = (float)relVector.LengthSquared() / distanceSq;
            f = 1 - f;
            f = f * f * f * f;
            f = 1 - f;

            // Push the indicator a bit up to be visible over the terrain
            const float pushUpDistance = 1.3f;
            // Nearby icons are barely lifted. At the example f ≈ 0.684, the lift is about 0.89
            // units along up.
            Vector3D actualPosition = position + (up * pushUpDistance * f);
            Vector3D.Normalize(actualPosition - cameraPos);
            Vector2 screenPoint = Vector2.Zero;
            bool isBehind;

            // Do not draw indicators behind camera
            if (!TryComputeScreenPoint(actualPosition, out screenPoint, out isBehind) || isBehind)
            {
                return;
            }

            // Resize the indicator if it is further away
            float indicatorSize = 50f * (1 - f);
            Color indicatorColor = new Color(1f, 1f, 1f, (1 - f) * 0.8f);

            AddTexturedQuad(texture, screenPoint, -Vector2.UnitY, indicatorColor, indicatorSize, indicatorSize);

            if (!string.IsNullOrWhiteSpace(debugText))
            {
                MyRenderProxy.DebugDrawText3D(actualPosition, debugText, Color.White, 1, true);
            }
        }

        /// <summary>
        /// Uses the local character's matrix when its first-person camera is the active camera.
        /// Otherwise it uses the sector's active camera, and falls back to identity when neither
        /// exists.
        /// </summary>
        private static MatrixD ActiveWorldMatrix
        {
            get
            {
                if (MySession.Static != null && MySession.Static.LocalCharacter != null &&
                    MySession.Static.LocalCharacter.Components.Get<VRage.Components.Entity.Camera.MyFirstPersonCameraComponent>() ==
                    VRage.Components.Entity.Camera.MyCameraComponent.ActiveCamera)
                {
                    return MySession.Static.LocalCharacter.WorldMatrix;
                }

                if (MySector.ActiveCamera != null)
                {
                    return MySector.ActiveCamera.GetWorldMatrix();
                }

                return MatrixD.Identity;
            }
        }

        /// <summary>
        /// Projects a world point through the active camera's view and projection matrices into HUD
        /// coordinates. It returns false only when the projected W is zero. isBehind is computed
        /// separately from the camera's forward vector.
        /// </summary>
        public static bool TryComputeScreenPoint(Vector3D worldPosition, out Vector2 projectedPoint2D, out bool isBehind)
        {
            MatrixD view = MySector.ActiveCamera.GetViewMatrix();
            Vector3D viewPosition = Vector3D.Transform(worldPosition, view);
            Vector4D projectedPoint4D =
                Vector4D.Transform(viewPosition, (MatrixD)MySector.ActiveCamera.GetProjectionSetup().ProjectionMatrix);
            // A point with positive view-space Z lies behind the camera, so X and Y are negated
            // after projection.
            if (viewPosition.Z > 0.0)
            {
                projectedPoint4D.X *= -1.0;
                projectedPoint4D.Y *= -1.0;
            }

            if (projectedPoint4D.W == 0.0)
            {
                projectedPoint2D = Vector2.Zero;
                isBehind = false;
                return false;
            }

            // Maps clip X from −1..1 to 0..1, and flips Y so that 0 is the top. For example, X/W =
            // 0.5 gives 0.75.
            projectedPoint2D = new Vector2((float)(projectedPoint4D.X / projectedPoint4D.W / 2.0) + 0.5f, (float)(-projectedPoint4D.Y / projectedPoint4D.W) / 2f + 0.5f);
            if (MyVideoSettingsManager.IsTripleHead())
            {
                // In triple-head mode, the centre third of the range (1/3 to 2/3) is stretched to
                // 0..1.
                projectedPoint2D.X = (projectedPoint2D.X - 1 / 3f) / (1 / 3f);
            }

            Vector3D forwardVector = (Vector3D)worldPosition - ActiveWorldMatrix.Translation;
            forwardVector.Normalize();

            // Indicators are only drawn for the points in front of the camera
            var worldMatrix = MySector.ActiveCamera.GetWorldMatrix();
            double dot = Vector3D.Dot(worldMatrix.Forward, forwardVector);
            isBehind = dot < 0.0;
            Vector2 hudSize = MyGuiManager.GetHudSize();
            // The 0..1 point is scaled to HUD size at the end, after the behind test.
            projectedPoint2D = projectedPoint2D * hudSize;
            return true;
        }

        /// <summary>
        /// Scales a HUD coordinate by the safe fullscreen rectangle's size divided by the HUD size.
        /// In triple-head mode, X is first shifted by one HUD unit.
        /// </summary>
        public static Vector2 ConvertHudCoordinateToScreenCoordinate(Vector2 hudCoordinate)
        {
            Vector2 safeSize = new Vector2((float)MyGuiManager.GetSafeFullscreenRectangle().Width, (float)MyGuiManager.GetSafeFullscreenRectangle().Height);
            float scaleX = safeSize.X / MyGuiManager.GetHudSize().X;
            float scaleY = safeSize.Y / MyGuiManager.GetHudSize().Y;
            if (MyVideoSettingsManager.IsTripleHead())
                ++hudCoordinate.X;
            return new Vector2(hudCoordinate.X * scaleX, hudCoordinate.Y * scaleY);
        }

        /// <summary>
        /// Markers with identity 0 stay white. Other markers take their colour from the diplomatic
        /// status definition when one exists. The returned object is the shared instance, so its
        /// colour changes on the next call.
        /// </summary>
        public override MyMarkerStyle GetStyleForMarker(MyHudEntityParams hudEntityParams)
        {
            m_markerStyle.Color = Color.White;
            if (hudEntityParams.IdentityId != 0)
            {
                var diplomaticRelationship = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(new MyDiplomaticParty(MySession.Static.LocalIdentityId), new MyDiplomaticParty(hudEntityParams.IdentityId));
                if (diplomaticRelationship.StatusDefinition != null)
                {
                    m_markerStyle.Color = diplomaticRelationship.StatusDefinition.Color;
                }
            }

            return m_markerStyle;
        }
    }
}
