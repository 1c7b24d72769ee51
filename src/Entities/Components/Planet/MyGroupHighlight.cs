/*
 * Builds a translucent wall mesh along the outer border of a set of planet areas and fades it in
 * and out through the render proxy's debug mesh. A Calculate overload fills the area cache, then a
 * worker job turns each area side whose neighbour lies outside the cache into wall geometry in
 * m_vertices. That geometry is colored either by diplomatic relation to a player or by one fixed
 * color. When the job completes, Show creates the mesh on first use or pushes the new vertices to
 * it. UpdateAlpha is then called repeatedly to drive the fade, and a finished fade-out deletes the
 * mesh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Medieval.Definitions;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;
using Sandbox.Game.Entities;
using VRage;
using VRage.Collections;
using VRage.Library.Collections;
using VRage.ParallelWorkers;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.Entities.Components.Planet
{
    public class MyGroupHighlight
    {
        /// <summary>
        /// Fade duration in DateTime ticks of 100 ns, so 2,000,000 ticks is 0.2 seconds; it times
        /// fade-in as well as fade-out.
        /// </summary>
        internal const long FadeOutTime = 2000L * 1000L;
        
        private readonly MyPlanetAreasComponent m_areas;
        /// <summary>
        /// Ids of the areas being outlined; a wall is drawn on a side only when the neighbour
        /// across it is not in this set.
        /// </summary>
        private readonly HashSet<long> m_areaCache = new HashSet<long>();
        /// <summary>
        /// uint.MaxValue means no render mesh exists; Show creates one when it sees this value and
        /// RemoveRenderObjects sets it back.
        /// </summary>
        private uint m_meshId = uint.MaxValue;
        /// <summary>
        /// Group.Version as of the last group Calculate; -1 until then, so IsValid reports a
        /// grouped highlight as stale before its first calculation.
        /// </summary>
        private int m_version;

        private FadeState m_fade;
        /// <summary>
        /// Tick at which the current fade began; UpdateAlpha measures progress from it and the Fade
        /// setter shifts it so a reversed fade does not restart from zero.
        /// </summary>
        private long m_fadeStart;

        /// <summary>
        /// Filled by the worker job in GenerateGroupHighlights and read by Show when that job
        /// completes.
        /// </summary>
        private readonly List<MyFormatPositionColor> m_vertices;

        public enum FadeState : byte
        {
            /// <summary>
            /// Highlight is fading in.
            /// </summary>
            FadeIn,
            /// <summary>
            /// Highlight is fading out.
            /// </summary>
            FadeOut,
            /// <summary>
            /// Highlight is visible.
            /// </summary>
            Normal
        }
        /// <summary>
        /// Null for highlights made with the public constructor; those color each area by its own
        /// owner and cannot use the group overload of Calculate.
        /// </summary>
        public readonly MyAreaGroup Group;
        public int Id { get; internal set; }
        public float Distance = float.PositiveInfinity;
        /// <summary>
        /// Multiplier on every alpha sent to the mesh, applied on top of the fade progress.
        /// </summary>
        public float Alpha = 1.0f;

        public CollectionReader<long> Areas => m_areaCache;

        internal MyGroupHighlight(MyAreaGroup group, MyPlanetAreasComponent areas)
        {
            Group = group;
            m_version = -1;
            m_areas = areas;
            m_fade = FadeState.FadeIn;
            m_vertices = new List<MyFormatPositionColor>();
            Id = -1;
        }

        public MyGroupHighlight(MyPlanetAreasComponent areas)
        {
            Group = null;
            m_version = -1;
            m_areas = areas;
            m_fade = FadeState.FadeIn;
            m_vertices = new List<MyFormatPositionColor>();
            Id = -1;
        }

        /// <summary>
        /// Assigning a different state moves the fade start. If the old fade has not finished,
        /// elapsed time e becomes FadeOutTime minus e: with e = 500,000 the start is set to now
        /// minus 1,500,000, so the new fade begins at raw progress 0.75 instead of 0.
        /// </summary>
        public FadeState Fade
        {
            get => m_fade;
            set
            {
                if (m_fade != value)
                {
                    long now = DateTime.Now.Ticks;
                    
                    long diff = m_fadeStart - now;
                    if (now - m_fadeStart < FadeOutTime)
                    {
                        m_fadeStart = now - diff - FadeOutTime;
                    }
                    else
                    {
                        m_fadeStart = now;
                    }
                    
                    m_fade = value;
                }
            }
        }

        /// <summary>
        /// False only for a grouped highlight whose group version changed since the last group
        /// Calculate; highlights without a group never report stale.
        /// </summary>
        public bool IsValid()
        {
            return Group == null || m_version == Group.Version;
        }
        
        /// <summary>
        /// Copies the group's areas and version on the calling thread so the worker reads only the
        /// cache; edges are colored by the relation between relativeToPlayer and the group owner.
        /// </summary>
        public void Calculate(long relativeToPlayer, MyAreaHighlightDefinition def)
        {
            if (Group == null)
                throw new InvalidOperationException("This variant cannot be called when group is null.");
            m_areaCache.Clear();
            m_areaCache.UnionWith(Group.Areas);
            m_version = Group.Version;
            Workers.Do(() => GenerateGroupHighlights(relativeToPlayer, def), priority: 1)
                   .OnComplete(Show);
        }
        
        /// <summary>
        /// Fixed-color overloads outline the given areas in one color; they leave m_version
        /// unchanged.
        /// </summary>
        public void Calculate(long area, Color color, MyAreaHighlightDefinition def)
        {
            m_areaCache.Clear();
            m_areaCache.Add(area);
            Workers.Do(() => GenerateGroupHighlights(color, def), priority: 1)
                   .OnComplete(Show);
        }
        
        public void Calculate(IEnumerable<long> areas, Color color, MyAreaHighlightDefinition def)
        {
            m_areaCache.Clear();
            m_areaCache.UnionWith(areas);
            Workers.Do(() => GenerateGroupHighlights(color, def), priority: 1)
                   .OnComplete(Show);
        }
        
        /// <summary>
        /// Relation-colored overloads for explicit areas; with no Group each area takes the color
        /// of its own owner's relation to relativeToPlayer.
        /// </summary>
        public void Calculate(long area, long relativeToPlayer, MyAreaHighlightDefinition def)
        {
            m_areaCache.Clear();
            m_areaCache.Add(area);
            Workers.Do(() => GenerateGroupHighlights(relativeToPlayer, def), priority: 1)
                   .OnComplete(Show);
        }
        
        public void Calculate(IEnumerable<long> areas, long relativeToPlayer, MyAreaHighlightDefinition def)
        {
            m_areaCache.Clear();
            m_areaCache.UnionWith(areas);
            Workers.Do(() => GenerateGroupHighlights(relativeToPlayer, def), priority: 1)
                   .OnComplete(Show);
        }

        /// <summary>
        /// GenerateGroupHighlights passes the same index i to GetNeighbour and to CalculateEdge, so
        /// each pair names the two corners on that neighbour's side.
        /// </summary>
        private static readonly MyTuple<byte, byte>[] EdgeCorners = {
            new MyTuple<byte, byte>(0, 3), // left
            new MyTuple<byte, byte>(1, 2), // right
            new MyTuple<byte, byte>(0, 1), // top
            new MyTuple<byte, byte>(2, 3)  // bottom
        };

        /// <summary>
        /// Emits the wall for one area side. The straight line between two corners is split into
        /// SegmentCount pieces, each sample is projected to the planet surface, and each piece gets
        /// two quads offset by Rise and by Depth along the sample's normalized local position.
        /// Surface vertices take the full color and offset vertices are transparent, so the wall
        /// fades away from the ground. With SegmentCount 4, samples fall at 0, 0.25, 0.5, 0.75 and
        /// 1 and the side yields 16 triangles; with 0 it yields none.
        /// </summary>
        private void CalculateEdge(Vector3D[] corners, int dir, Color color, MyAreaHighlightDefinition def)
        {
            Vector3D start, end;

            {
                var tuple = EdgeCorners[dir];
                start = corners[tuple.Item1];
                end = corners[tuple.Item2];
            }

            var planet = m_areas.Planet;
            Vector3D previousPoint = planet.GetClosestSurfacePointLocal(start);
            Vector3D previousPoint2 = default;
            Vector3D.Normalize(ref previousPoint, out previousPoint2);
            // Same color with zero alpha, for the vertices lifted away from the surface.
            Color transparentColor = new Color(color, 0);
            
            // Generate the segments
            int segmentCount = def.WallSettings.SegmentCount;
            float rise = def.WallSettings.Rise;
            float depth = def.WallSettings.Depth;
            for (int i = 1; i <= segmentCount; i++)
            {
                // Interpolating on the straight chord and then projecting makes the wall follow
                // the terrain between the corners.
                Vector3D point = planet.GetClosestSurfacePointLocal(Vector3D.Lerp(start, end, i / (float)segmentCount));
                Vector3D point2 = default;
                Vector3D.Normalize(ref point, out point2);
                Vector3D tempV = previousPoint;
                Vector3D tempV2 = point;

                Vector3D v1, v2;
                // rise render
                v1 = previousPoint + previousPoint2 * rise;
                v2 = point + point2 * rise;
                // These two triangles form the quad spanning both surface points and their
                // Rise-offset copies.
                m_vertices.AddTriangle(tempV, color, v1, transparentColor, tempV2, color);
                m_vertices.AddTriangle(tempV2, color, v2, transparentColor, v1, transparentColor);
                
                // depth render
                v1 = previousPoint + previousPoint2 * depth;
                v2 = point + point2 * depth;
                m_vertices.AddTriangle(tempV, color, v1, transparentColor, tempV2, color);
                m_vertices.AddTriangle(tempV2, color, v2, transparentColor, v1, transparentColor);
                
                // Carry this sample forward so the next segment starts where this one ended.
                previousPoint = point;
                previousPoint2 = point2;
            }
        }

        /// <summary>
        /// With a Group, every side starts from the group owner's relation color; without one, each
        /// area uses its own owner's. An outside neighbour with a non-zero owner blends its
        /// relation color in through MixColors, while an unowned neighbour leaves the owner color.
        /// Owner 0 is used when the container has no ownership component.
        /// </summary>
        private void GenerateGroupHighlights(long relativeToPlayer, MyAreaHighlightDefinition def)
        {
            MyPlanetAreaOwnershipComponent ownership =
                m_areas.Container.Get<MyPlanetAreaOwnershipComponent>();
            
            // Generate local area color
            m_vertices.Clear();

            Color ownerRelationColor = Group != null ?
                GetRelationColor(relativeToPlayer, Group.Owner, def) : default(Color);

            foreach (Int64 areaId in m_areaCache)
            {
                MyPlanetAreasComponent.UnpackAreaId(
                    areaId, out Int32 lat, out Int32 lon, out Int32 lod);
                
                if (Group == null)
                    ownerRelationColor = GetRelationColor(relativeToPlayer,
                        ownership != null ? ownership.GetAreaOwner(areaId) : 0, def);

                Vector3D[] corners = null;

                for (Int32 i = 0; i < 4; i++)
                {
                    Int64 neighbourId = m_areas.GetNeighbour(areaId, i);

                    // Only sides facing outside the set get a wall, so borders shared inside the
                    // set stay open.
                    if (!m_areaCache.Contains(neighbourId))
                    {
                        // Bounds are computed at most once per area, and only when some side needs
                        // a wall.
                        if (corners == null)
                            corners = m_areas.CalculateBounds(areaId);

                        Int64 neighbourOwner = 0;

                        if (ownership != null)
                            neighbourOwner = ownership.GetAreaOwner(neighbourId);

                        if (neighbourOwner != 0)
                        {
                            Color neighbourRelationColor =
                                GetRelationColor(relativeToPlayer, neighbourOwner, def);

                            CalculateEdge(corners, i, MixColors(neighbourRelationColor, ownerRelationColor), def);
                        }
                        else
                        {
                            CalculateEdge(corners, i, ownerRelationColor, def);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fixed-color variant: the same outer-side test without any ownership or diplomacy
        /// lookups.
        /// </summary>
        private void GenerateGroupHighlights(Color color, MyAreaHighlightDefinition def)
        {
            m_vertices.Clear();

            foreach (Int64 areaId in m_areaCache)
            {
                MyPlanetAreasComponent.UnpackAreaId(
                    areaId, out Int32 lat, out Int32 lon, out Int32 lod);
                
                Vector3D[] corners = null;

                for (Int32 i = 0; i < 4; i++)
                {
                    Int64 neighbourId = m_areas.GetNeighbour(areaId, i);

                    if (!m_areaCache.Contains(neighbourId))
                    {
                        if (corners == null)
                            corners = m_areas.CalculateBounds(areaId);

                        CalculateEdge(corners, i, color, def);
                    }
                }
            }
        }

        /// <summary>
        /// Per-channel average with integer division, e.g. (255,0,0,200) and (0,0,255,100) give
        /// (127,0,127,150).
        /// </summary>
        private Color MixColors(Color c1, Color c2)
        {
            return new Color((c1.R + c2.R) / 2,
                (c1.G + c2.G) / 2,
                (c1.B + c2.B) / 2,
                (c1.A + c2.A) / 2);
        }
        
        /// <summary>
        /// Uses the color of the diplomatic status between the two parties, or White when the
        /// relation has no status definition, and always replaces its alpha with def.MaxAlpha.
        /// </summary>
        private Color GetRelationColor(long playerId, long areaOwner, MyAreaHighlightDefinition def)
        {
            MyDiplomaticRelationship relation = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(
                new MyDiplomaticParty(playerId), new MyDiplomaticParty(areaOwner));

            Color diplomacyColor = Color.White;

            if (relation.StatusDefinition != null)
                diplomacyColor = relation.StatusDefinition.Color;

            return new Color(diplomacyColor, def.MaxAlpha);
        }

        /// <summary>
        /// Completion callback of the worker job. Empty geometry leaves any existing mesh
        /// untouched. The first non-empty result creates the mesh in the planet entity's world
        /// matrix and restarts fade-in directly, bypassing the Fade setter. Later results replace
        /// the vertices and apply the current Alpha.
        /// </summary>
        internal void Show()
        {
            if (m_vertices.Count == 0)
                return;

            if (m_meshId == uint.MaxValue)
            {
                m_meshId = MyRenderProxy.DebugDrawCreateMesh("Area group highlight", m_vertices, 
                    m_areas.Entity.WorldMatrix, 0f, true, true, false);
                m_fade = FadeState.FadeIn;
                m_fadeStart = DateTime.Now.Ticks;
            }
            else
            {
                MyRenderProxy.DebugDrawUpdateMesh(m_meshId, m_vertices, null, Alpha);
            }
        }

        /// <summary>
        /// Deletes the mesh and marks it absent, so a later Show builds a new one with a fresh
        /// fade-in.
        /// </summary>
        internal void RemoveRenderObjects()
        {
            MyRenderProxy.RemoveRenderObject(m_meshId);
            m_meshId = uint.MaxValue;
        }

        /// <summary>
        /// While a fade runs, alpha follows the elapsed fraction of FadeOutTime, smoothed by
        /// SCurve3, rising for FadeIn and falling for FadeOut. At full progress a fade-out deletes
        /// the mesh, and either fade settles into Normal, after which alpha is just Alpha.
        /// </summary>
        internal void UpdateAlpha()
        {
            if (m_meshId == uint.MaxValue)
                return;
            
            if (m_fade != FadeState.Normal)
            {
                float raw = MathHelper.Clamp((DateTime.Now.Ticks - m_fadeStart) / (float)FadeOutTime,
                    0, 1);

                float progress = MathHelper.SCurve3(raw);
                
                // State byte 0 is FadeIn, so only FadeIn uses rising progress.
                MyRenderProxy.DebugDrawUpdateMesh(m_meshId, alpha: Alpha * ((byte) m_fade == 0 ? 
                    progress : 1 - progress));

                if (progress >= 1f)
                {
                    if (m_fade == FadeState.FadeOut)
                    {
                        RemoveRenderObjects();
                    }
                    
                    m_fade = FadeState.Normal;
                }
            }
            else
            {
                MyRenderProxy.DebugDrawUpdateMesh(m_meshId, alpha: Alpha);
            }
        }
    }
}
