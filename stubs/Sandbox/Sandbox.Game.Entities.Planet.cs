// Stand-in for the engine's Sandbox.Game.Entities.Planet: the list of planets that exist, cube-face math over a planet's surface, a planet's environment (made from its definition, sectors made as its children for the cells asked for; saved with their items and storage modules and made again, with their entity ids, once a loaded session runs) and gravity components.
using System;
using System.Collections.Generic;
using System.Linq;
using Sandbox.Engine.Voxels.Shape;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.WorldEnvironment.Definitions;
using Sandbox.Game.WorldEnvironment.ObjectBuilders;
using VRage.Definitions;
using VRage.Game.Components;
using VRageMath;

namespace Sandbox.Game.Entities.Planet
{
    public static class MyPlanets
    {
        private static readonly List<MyPlanet> m_planets = new List<MyPlanet>();

        public static void Register(MyPlanet planet)
        {
            if (!m_planets.Contains(planet))
                m_planets.Add(planet);
        }

        public static void UnRegister(MyPlanet planet) => m_planets.Remove(planet);

        public static List<MyPlanet> GetPlanets()
        {
            m_planets.RemoveAll(x => x.Closed);
            return m_planets;
        }
    }

    public static class MyEnvironmentCubemapHelper
    {
        private static readonly Vector3[] Forwards = { Vector3.Forward, Vector3.Backward, Vector3.Left, Vector3.Right, Vector3.Up, Vector3.Down };
        private static readonly Vector3[] Ups = { Vector3.Up, Vector3.Up, Vector3.Up, Vector3.Up, Vector3.Backward, Vector3.Forward };

        public static int FindCubeFace(ref Vector3D localPosition)
        {
            var abs = new Vector3D(Math.Abs(localPosition.X), Math.Abs(localPosition.Y), Math.Abs(localPosition.Z));
            if (abs.X >= abs.Y && abs.X >= abs.Z)
                return localPosition.X < 0 ? (int)Base6Directions.Direction.Left : (int)Base6Directions.Direction.Right;
            if (abs.Y >= abs.Z)
                return localPosition.Y < 0 ? (int)Base6Directions.Direction.Down : (int)Base6Directions.Direction.Up;
            return localPosition.Z < 0 ? (int)Base6Directions.Direction.Forward : (int)Base6Directions.Direction.Backward;
        }

        public static void GetForwardUp(Base6Directions.Direction face, out Vector3D forward, out Vector3D up)
        {
            forward = Forwards[(int)face];
            up = Ups[(int)face];
        }

        private static void GetAxes(int face, out Vector3D normal, out Vector3D u, out Vector3D v)
        {
            GetForwardUp((Base6Directions.Direction)face, out normal, out v);
            u = Vector3D.Cross(v, normal);
        }

        public static void ProjectToCube(ref Vector3D localPosition, out int face, out Vector2D texcoord)
        {
            face = FindCubeFace(ref localPosition);
            GetAxes(face, out var normal, out var u, out var v);
            double depth = Vector3D.Dot(localPosition, normal);
            if (depth == 0)
                depth = 1;
            texcoord = new Vector2D(Vector3D.Dot(localPosition, u) / depth, Vector3D.Dot(localPosition, v) / depth);
        }

        public static void ProjectToCube(ref Vector3 localPosition, out int face, out Vector2 texcoord)
        {
            Vector3D position = localPosition;
            ProjectToCube(ref position, out face, out Vector2D coords);
            texcoord = new Vector2((float)coords.X, (float)coords.Y);
        }

        public static void TexcoordToWorld(Vector2D texcoord, int face, double radius, out Vector3D localPosition)
        {
            GetAxes(face, out var normal, out var u, out var v);
            localPosition = Vector3D.Normalize(normal + u * texcoord.X + v * texcoord.Y) * radius;
        }

        public static int GetHeightmapFace(Base6Directions.Direction face) => (int)face;

        /// <summary>
        /// Sets region to the face number and leaves coords and resolution unused in this stub; the
        /// engine's helper also maps the coordinates into the heightmap's layout.
        /// </summary>
        public static void GetHeightmapCoords(Base6Directions.Direction face, int resolution, ref Vector2I coords, out int region)
        {
            region = GetHeightmapFace(face);
        }

        public static int GetNeighbouringFace(int face, int direction)
        {
            GetAxes(face, out var normal, out var u, out var v);
            var toward = direction switch { 0 => -u, 1 => u, 2 => -v, _ => v };
            return FindCubeFace(ref toward);
        }

        /// <summary>
        /// Only clamps the coordinates to the face's edges in this stub; the engine's helper moves
        /// them into the neighbouring face's own frame, which can turn or flip them.
        /// </summary>
        public static void TranslatePixelCoordsToNeighboringFace(Vector2I coords, int face, int direction, int resolution, out int newFace, out Vector2I newCoords)
        {
            newFace = GetNeighbouringFace(face, direction);
            newCoords = new Vector2I(MathHelper.Clamp(coords.X, 0, resolution - 1), MathHelper.Clamp(coords.Y, 0, resolution - 1));
        }

        /// <summary>
        /// Returns the coordinates unchanged in this stub; the engine's helper converts them from
        /// the source face's frame to the target face's frame.
        /// </summary>
        public static void TranslateTexcoordsToFace(int resolution, ref Vector2I coords, int sourceFace, int targetFace, out Vector2I result)
        {
            result = coords;
        }

        public static void GetNormalOrientation(Base6Directions.Direction face, Vector3 normal, out Quaternion orientation)
        {
            GetForwardUp(face, out var forward, out _);
            orientation = Quaternion.CreateFromForwardUp((Vector3)forward, normal);
        }

        /// <summary>
        /// Empty in this stub, so the callback is never called; the engine's helper calls it for
        /// each surface cell that the bounds touch.
        /// </summary>
        public static void IterateSurfaceCells(BoundingBoxD localBounds, int resolution, Action<int, int, int> callback)
        {
        }

        public static void RecalculateTransfroms()
        {
        }
    }

    public struct MySurfaceParams
    {
        public Vector3 Position;
        public Vector3 Gravity;
        public Vector3 Normal;
        public Vector3 Zenith;
        public float HeightRatio;
        public float Latitude;
        public float Longitude;
        public byte Material;
        public byte Biome;
        public int Face;
    }

    public class MyEnvironmentSectorProvider
    {
        private readonly List<MyObjectBuilder_EnvironmentSector> m_savedSectors = new List<MyObjectBuilder_EnvironmentSector>();

        public void InspectSectors(Action<MyObjectBuilder_EnvironmentSector> inspector)
        {
            foreach (var sector in m_savedSectors)
                inspector(sector);
        }
    }

    public class MyObjectBuilder_PlanetEnvironmentComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
        public class ItemDefinition
        {
            [System.Xml.Serialization.XmlAttribute] public string Type;
            [System.Xml.Serialization.XmlAttribute] public string Subtype;
        }

        // The item definitions and models that items name by their index, and the logical sectors.
        public List<ItemDefinition> ItemDefinitions = new List<ItemDefinition>();
        public List<VRage.ObjectBuilders.SerializableDefinitionId> Models = new List<VRage.ObjectBuilders.SerializableDefinitionId>();
        public List<MyObjectBuilder_EnvironmentSector> Sectors = new List<MyObjectBuilder_EnvironmentSector>();
    }

    public class MyObjectBuilder_PlanetEnvironmentComponentDefinition : VRage.Game.MyObjectBuilder_EntityComponentDefinition
    {
        public VRage.ObjectBuilders.SerializableDefinitionId Environment;
    }

    [VRage.Game.Definitions.MyDefinitionType(typeof(MyObjectBuilder_PlanetEnvironmentComponentDefinition))]
    public class MyPlanetEnvironmentComponentDefinition : VRage.Game.MyEntityComponentDefinition
    {
        public VRage.Game.MyDefinitionId Environment;

        protected override void Init(VRage.Game.MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            Environment = ((MyObjectBuilder_PlanetEnvironmentComponentDefinition)builder).Environment;
        }
    }

    // A planet's environment: its definition's item types, and a sector (lod 0, with its logical sector) for each cell of the surface that is asked for.
    [MyComponent(typeof(MyObjectBuilder_PlanetEnvironmentComponent))]
    public class MyPlanetEnvironmentComponent : MyEntityComponent, IMyEnvironmentOwner
    {
        public override void Init(VRage.Game.MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            if (definition is MyPlanetEnvironmentComponentDefinition environment)
                EnvironmentDefinition = VRage.Game.MyDefinitionManager.Get<MyWorldEnvironmentDefinition>(environment.Environment);
        }

        private readonly List<MyEnvironmentItemDefinition> m_definitions = new List<MyEnvironmentItemDefinition>();
        private readonly List<MyEnvironmentSector> m_sectors = new List<MyEnvironmentSector>();
        private readonly Dictionary<long, MyEnvironmentStorage> m_logicalSectors = new Dictionary<long, MyEnvironmentStorage>();
        private readonly List<MyPhysicalModelDefinition> m_models = new List<MyPhysicalModelDefinition>();

        public MyWorldEnvironmentDefinition EnvironmentDefinition { get; set; }

        private List<MyObjectBuilder_EnvironmentSector> m_savedSectors = new List<MyObjectBuilder_EnvironmentSector>();

        public override bool IsSerialized => true;

        public override VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_PlanetEnvironmentComponent)base.Serialize(copy);
            builder.ItemDefinitions = m_definitions.Select(d => new MyObjectBuilder_PlanetEnvironmentComponent.ItemDefinition { Type = d.Type.Name.String, Subtype = d.Subtype.String }).ToList();
            builder.Models = m_models.Select(m => (VRage.ObjectBuilders.SerializableDefinitionId)m.Id).ToList();
            builder.Sectors = m_sectors.Select(s => s.DataView.LogicalSectors[0].GetObjectBuilder(s.Id)).ToList();
            return builder;
        }

        public override void Deserialize(VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent builder)
        {
            var saved = (MyObjectBuilder_PlanetEnvironmentComponent)builder;
            m_definitions.AddRange(saved.ItemDefinitions.Select(d => new MyEnvironmentItemDefinition(EnvironmentDefinition.Types.ItemTypes[d.Type], VRage.Utils.MyStringHash.GetOrCompute(d.Subtype))));
            m_models.AddRange(saved.Models.Select(m => VRage.Game.MyDefinitionManager.Get<MyPhysicalModelDefinition>(m)));
            m_savedSectors = saved.Sectors;
        }

        // The saved sectors are made again, with their items and modules, once the session runs (its components ready), not while it makes the world.
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if (VRage.Session.MySession.Static.Ready)
                MakeSavedSectors();
            else
                VRage.Session.MySession.Static.OnReady += MakeSavedSectors;
        }

        private void MakeSavedSectors()
        {
            VRage.Session.MySession.Static.OnReady -= MakeSavedSectors;
            foreach (var saved in m_savedSectors.ToList())
                GetSectorForPosition(saved.Position);
        }

        public readonly MyEnvironmentSectorProvider[] PerFaceProviders = new MyEnvironmentSectorProvider[6];

        public MyPlanetEnvironmentComponent()
        {
            for (int i = 0; i < PerFaceProviders.Length; i++)
                PerFaceProviders[i] = new MyEnvironmentSectorProvider();
        }

        public List<MyEnvironmentItemDefinition> Definitions => m_definitions;

        public short GetItemDefinitionIndex(ref MyEnvironmentItemDefinition definition)
        {
            int index = m_definitions.IndexOf(definition);
            if (index < 0)
            {
                m_definitions.Add(definition);
                index = m_definitions.Count - 1;
            }
            return (short)index;
        }

        public MyEnvironmentItemDefinition? GetItemDefinitionFromIndex(int index)
        {
            if (index < 0 || index >= m_definitions.Count)
                return null;
            return m_definitions[index];
        }

        public short GetModelId(MyPhysicalModelDefinition modelDefinition)
        {
            int index = m_models.IndexOf(modelDefinition);
            if (index < 0)
            {
                m_models.Add(modelDefinition);
                index = m_models.Count - 1;
            }
            return (short)index;
        }

        public MyPhysicalModelDefinition GetModelForId(short id) => id >= 0 && id < m_models.Count ? m_models[id] : null;

        public void GetSurfaceZenithForPoint(ref Vector3D point, out Vector3D zenith)
        {
            Vector3D center = Entity?.GetPosition() ?? Vector3D.Zero;
            zenith = point == center ? Vector3D.Up : Vector3D.Normalize(point - center);
        }

        /// <summary>
        /// Leaves the point unchanged in this stub; the engine's component moves it onto the
        /// planet's surface.
        /// </summary>
        public void ProjectPointToSurface(ref Vector3D point)
        {
        }

        public void AddSector(MyEnvironmentSector sector)
        {
            sector.Owner = this;
            m_sectors.Add(sector);
        }

        public void AddLogicalSector(MyEnvironmentStorage storage)
        {
            storage.Owner = this;
            m_logicalSectors[storage.Id] = storage;
        }

        public MyEnvironmentStorage GetLogicalSector(long id)
        {
            m_logicalSectors.TryGetValue(id, out var storage);
            return storage;
        }

        public MyEnvironmentSector GetSectorForPosition(Vector3D localPosition)
        {
            if (EnvironmentDefinition == null)
                return null;
            var size = EnvironmentDefinition.SectorSize > 0 ? EnvironmentDefinition.SectorSize : 64;
            var cell = new Vector3D(Math.Floor(localPosition.X / size), Math.Floor(localPosition.Y / size), Math.Floor(localPosition.Z / size));
            var center = (cell + 0.5) * size;
            foreach (var sector in m_sectors)
                if (sector.SectorCenter == center)
                    return sector;
            var id = m_sectors.Count + 1;
            var storage = new MyEnvironmentStorage { Id = id, RelativePos = center };
            var created = new MyEnvironmentSector { SectorId = id, SectorCenter = center, HasPhysics = true, DataView = new MyEnvironmentDataView { Items = storage.Items } };
            // A saved sector is made again with its entity id, its items and modules.
            var saved = m_savedSectors.Find(s => s.Position == center);
            created.InitFromDefinition(null, new VRage.ObjectBuilders.MyObjectBuilder_EntityBase { EntityId = saved?.EntityId ?? 0 });
            AddLogicalSector(storage);
            created.DataView.LogicalSectors.Add(storage);
            storage.ItemAdded = created.AddProxyItem;
            AddSector(created);
            // A sector is a child entity of the planet, with the box of its cell (not saved: it is made again from the logical sector).
            created.Save = false;
            created.PositionComp.LocalAABB = new BoundingBox(new Vector3((float)(-size / 2)), new Vector3((float)(size / 2)));
            if (Entity != null)
            {
                Entity.Hierarchy.AddChild(created);
                created.PositionComp.SetPosition(Vector3D.Transform(center, Entity.PositionComp.WorldMatrix));
            }
            Entity?.Scene?.ActivateEntity(created);
            if (saved != null && m_savedSectors.Remove(saved))
                storage.Load(saved);
            return created;
        }

        public List<MyEnvironmentSector> GetSectorsInRange(MyShapeSphere shape)
        {
            var result = new List<MyEnvironmentSector>();
            double range = (double)shape.Radius * shape.Radius;
            foreach (var sector in m_sectors)
                if (Vector3D.DistanceSquared(sector.SectorCenter, shape.Center) <= range)
                    result.Add(sector);
            return result;
        }

        /// <summary>
        /// Only the position, normal, zenith and gravity are set in this stub, with gravity as a
        /// unit vector and height, latitude, longitude, material, biome and face left at zero; the
        /// engine's component reads these from the planet's surface and maps.
        /// </summary>
        public void QuerySurfaceParameters(Vector3D localOrigin, ref BoundingBoxD queryBounds, List<Vector3> queries, List<MySurfaceParams> results)
        {
            foreach (var query in queries)
            {
                var position = localOrigin + query;
                var zenith = position == Vector3D.Zero ? Vector3.Up : (Vector3)Vector3D.Normalize(position);
                results.Add(new MySurfaceParams { Position = (Vector3)position, Normal = zenith, Zenith = zenith, Gravity = -zenith });
            }
        }
    }

    public class MyGravityProviderComponent : MyEntityComponent
    {
        public float GravityAcceleration = 9.81f;

        public Vector3 GetWorldGravity(Vector3D worldPoint)
        {
            var direction = Entity.PositionComp.GetPosition() - worldPoint;
            if (direction == Vector3D.Zero)
                return Vector3.Zero;
            return (Vector3)Vector3D.Normalize(direction) * GravityAcceleration;
        }
    }
}
