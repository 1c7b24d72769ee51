// Stand-in for the engine's Sandbox.Game.Entities: MyEntities, which finds the entities of the active scenes by id or place.
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Game.Entity;
using VRage.Scene;
using VRageMath;

namespace Sandbox.Game.Entities
{
    public static class MyEntities
    {
        private static readonly HashSet<MyScene> s_hooked = new HashSet<MyScene>();

        public static event Action<MyEntity> OnEntityAdd;
        public static event Action<MyEntity> OnEntityRemove;
        public static event Action OnCloseAll;

        private static IEnumerable<MyScene> Scenes
        {
            get
            {
                foreach (var scene in MyScene.ActiveScenes.ToList())
                {
                    if (s_hooked.Add(scene))
                    {
                        scene.EntityActivated += e => OnEntityAdd?.Invoke(e);
                        scene.EntityDeactivated += e => OnEntityRemove?.Invoke(e);
                    }
                    yield return scene;
                }
            }
        }

        public static bool TryGetEntityById(EntityId id, out MyEntity entity)
        {
            foreach (var scene in Scenes)
                if (scene.TryGetEntity(id, out entity))
                    return true;
            entity = null;
            return false;
        }

        public static bool TryGetEntityById<T>(EntityId id, out T entity) where T : MyEntity
        {
            entity = TryGetEntityById(id, out MyEntity found) ? found as T : null;
            return entity != null;
        }

        public static MyEntity GetEntityById(EntityId id) => TryGetEntityById(id, out MyEntity entity) ? entity : throw new KeyNotFoundException($"No entity {id}.");

        public static MyEntity GetEntityByIdOrDefault(EntityId id) => TryGetEntityById(id, out MyEntity entity) ? entity : null;

        public static bool EntityExists(EntityId id) => TryGetEntityById(id, out MyEntity _);

        public static IEnumerable<MyEntity> GetEntities() => Scenes.SelectMany(s => s.Entities).ToList();

        /// <summary>
        /// Only entity positions are tested, so sizes are ignored; the engine's query also takes
        /// entities whose bounds just reach the sphere.
        /// </summary>
        public static List<MyEntity> GetEntitiesInSphere(ref BoundingSphereD sphere)
        {
            var result = new List<MyEntity>();
            foreach (var entity in GetEntities())
                if (sphere.Contains(entity.GetPosition()) != ContainmentType.Disjoint)
                    result.Add(entity);
            return result;
        }

        /// <summary>
        /// Gives back basePos unchanged and never null, with no check for room; the engine's
        /// version searches around it for a free spot and gives null when it finds none.
        /// </summary>
        public static Vector3D? FindFreePlace(Vector3D basePos, float radius, int maxTestCount = 20, int testsPerDistance = 5, float stepSize = 1f, bool ignoreGrids = false) => basePos;

        // The first entity a line meets: as models hold no triangles, none.
        public static VRage.Game.Models.MyIntersectionResultLineTriangleEx? GetIntersectionWithLine(ref LineD line, MyEntity ignoredEntity, MyEntity ignoredEntity2, bool ignoreChildren = false, bool ignoreFloatingObjects = true, bool ignoreHandWeapons = true) => null;

        public static void Close(MyEntity entity) => entity.Close();

        public static void CloseAll()
        {
            foreach (var scene in MyScene.ActiveScenes.ToList())
                scene.Unload();
            OnCloseAll?.Invoke();
        }
    }
}
