// Stand-in for the engine's VRage.Components.Session: spatial entity queries; they find the planets that exist, a box query of static entities also the top-level ones with a static body in it, and a sphere or ray query of all entities also the dynamic ones whose bounds it meets.
using System;
using System.Collections.Generic;
using System.Linq;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using VRage.Game.Entity;
using VRageMath;

namespace VRage.Components.Session
{
    [Flags]
    public enum MyEntityQueryType : byte
    {
        Static = 1,
        Dynamic = 2,
        Both = Static | Dynamic,
        IgnoreVolumetric = 4,
    }

    public static class MyGamePruningStructure
    {
        private static IEnumerable<MyPlanet> Planets(MyEntityQueryType type) =>
            (type & MyEntityQueryType.Static) != 0 ? MyPlanets.GetPlanets() : (IEnumerable<MyPlanet>)Array.Empty<MyPlanet>();

        private static BoundingSphereD Bounds(MyPlanet planet) =>
            new BoundingSphereD(planet.WorldMatrix.Translation, Math.Max(planet.MaximumRadius, planet.AverageRadius));

        /// <summary>
        /// In this stub only planets are added, and only when the query type includes Static; the
        /// engine's pruning structure returns every top-most entity it holds.
        /// </summary>
        public static void GetTopmostEntities(List<MyEntity> result, MyEntityQueryType type = MyEntityQueryType.Both)
        {
            result.AddRange(Planets(type));
        }

        public static void GetAllEntitiesInSphere(ref BoundingSphereD sphere, List<MyEntity> result, MyEntityQueryType type = MyEntityQueryType.Both)
        {
            GetTopMostEntitiesInSphere(ref sphere, result, type);
            if ((type & MyEntityQueryType.Dynamic) != 0)
                foreach (var entity in MyEntities.GetEntities())
                    if (!(entity is MyPlanet) && entity.PositionComp.WorldAABB.Intersects(sphere))
                        result.Add(entity);
        }

        /// <summary>
        /// In this stub only planets are tested, using a sphere of their larger radius, so grids
        /// and other top-most entities are never found here, unlike in the engine.
        /// </summary>
        public static void GetTopMostEntitiesInSphere(ref BoundingSphereD sphere, List<MyEntity> result, MyEntityQueryType type = MyEntityQueryType.Both)
        {
            foreach (var planet in Planets(type))
                if (Bounds(planet).Intersects(sphere))
                    result.Add(planet);
        }

        public static void GetTopMostEntitiesOutsideSphere(ref BoundingSphereD sphere, List<MyEntity> result, MyEntityQueryType type = MyEntityQueryType.Both)
        {
            foreach (var planet in Planets(type))
                if (!Bounds(planet).Intersects(sphere))
                    result.Add(planet);
        }

        public static void GetTopmostEntitiesInBox(ref BoundingBoxD box, List<MyEntity> result, MyEntityQueryType type = MyEntityQueryType.Both)
        {
            foreach (var planet in Planets(type))
                if (box.Intersects(Bounds(planet)))
                    result.Add(planet);
            if ((type & MyEntityQueryType.Static) != 0)
                foreach (var entity in MyEntities.GetEntities())
                    if (!(entity is MyPlanet) && entity.IsTopLevel && entity.Physics?.IsStatic == true && entity.PositionComp.WorldAABB.Intersects(box))
                        result.Add(entity);
        }

        // The planets whose bounds the ray meets and (dynamic) the entities whose bounds it meets, nearest first.
        public static void GetAllEntitiesInRay(ref LineD ray, List<MyLineSegmentOverlapResult<MyEntity>> result, MyEntityQueryType type = MyEntityQueryType.Both)
        {
            var found = new List<MyLineSegmentOverlapResult<MyEntity>>();
            foreach (var planet in Planets(type))
            {
                var bounds = Bounds(planet);
                var along = Vector3D.Dot(bounds.Center - ray.From, ray.Direction);
                var inside = bounds.Radius * bounds.Radius - (Vector3D.DistanceSquared(bounds.Center, ray.From) - along * along);
                if (inside >= 0 && along + Math.Sqrt(inside) >= 0 && along - Math.Sqrt(inside) <= ray.Length)
                    found.Add(new MyLineSegmentOverlapResult<MyEntity> { Element = planet, Distance = Math.Max(0, along - Math.Sqrt(inside)) });
            }
            if ((type & MyEntityQueryType.Dynamic) != 0)
                foreach (var entity in MyEntities.GetEntities())
                    if (!(entity is MyPlanet) && entity.PositionComp.WorldAABB.Intersects(ref ray, out double distance))
                        found.Add(new MyLineSegmentOverlapResult<MyEntity> { Element = entity, Distance = distance });
            result.AddRange(found.OrderBy(r => r.Distance));
        }
    }
}
