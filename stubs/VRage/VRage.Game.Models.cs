// Stand-in for the engine's VRage.Game.Models: models as plain data (asset name, bounds, dummies, bones, parts, meshes), kept by asset name; nothing is loaded from files or drawn, and lines meet no triangles.
using System;
using System.Collections.Generic;
using System.Linq;
using Havok;
using VRage.Game.Entity;
using VRageMath;
using VRage.Models;
using VRageRender.Import;

namespace VRage.Game.Models
{
    [Flags]
    public enum IntersectionFlags
    {
        DIRECT_TRIANGLES = 1,
        FLIPPED_TRIANGLES = 2,
        ALL_TRIANGLES = DIRECT_TRIANGLES | FLIPPED_TRIANGLES,
    }

    public interface IMyIntersection
    {
        bool GetIntersectionWithLine(ref LineD line, ref MyIntersectionResult result, IntersectionFlags flags);
    }

    // The result of a line test against some shape; kinds of results derive from it.
    public class MyIntersectionResult
    {
        public Vector3D Position;
        public Vector3 Normal;
        public double Distance;
    }

    public struct MyIntersectionResultLineTriangle
    {
        public double Distance;
        public Vector3 Normal;
        public int TriangleIndex;
        public string Material;
    }

    public struct MyIntersectionResultLineTriangleEx
    {
        public MyIntersectionResultLineTriangle Triangle;
        public MyEntity Entity;
        public Vector3D IntersectionPointInWorldSpace;
        public Vector3 NormalInWorldSpace;
        public LineD InputLineInObjectSpace;
    }

    public class MyModelBone
    {
        public string Name;
        public int Index;
        public int Parent = -1;
        public Matrix Transform = Matrix.Identity;
    }

    public class MyMeshMaterial
    {
        public string Name;
        public Dictionary<string, string> Textures = new Dictionary<string, string>();
    }

    public class MyMesh
    {
        public MyMeshMaterial Material = new MyMeshMaterial();
    }

    public interface IMyModel
    {
        string AssetName { get; }
        HkShape CollisionShape { get; }
        BoundingBox BoundingBox { get; }
        IEnumerable<MyModelPart> ModelParts { get; }
        IEnumerable<MyModelDummy> Dummies { get; }
        ICollection<MyModelBone> Bones { get; }
        IEnumerable<HkShape> CollisionShapes { get; }
        IEnumerable<string> AssetNames { get; }

        bool GetIntersectionWithLine(ref LineD line, ref MyIntersectionResultLineTriangle result, IntersectionFlags flags = IntersectionFlags.ALL_TRIANGLES);
    }

    // The dummies of a model by name; enumerated as name/dummy pairs.
    public class MyModelDummies : Dictionary<string, MyModelDummy>
    {
        public MyModelDummy FirstOrDefault(Func<MyModelDummy, bool> predicate) => Values.FirstOrDefault(predicate);
    }

    public class MyModel : IMyModel
    {
        public MyModel(string assetName) { AssetName = assetName; }

        public string AssetName { get; }
        public BoundingBox BoundingBox { get; set; }
        public BoundingSphere BoundingSphere => BoundingSphere.CreateFromBoundingBox(BoundingBox);
        public HkShape CollisionShape { get; set; } = HkShape.Empty;
        public MyModelDummies Dummies { get; } = new MyModelDummies();
        public List<MyModelBone> Bones { get; } = new List<MyModelBone>();
        public List<MyModelPart> ModelParts { get; } = new List<MyModelPart>();
        public List<MyMesh> Meshes { get; } = new List<MyMesh>();

        IEnumerable<MyModelDummy> IMyModel.Dummies => Dummies.Values;
        ICollection<MyModelBone> IMyModel.Bones => Bones;
        IEnumerable<MyModelPart> IMyModel.ModelParts => ModelParts;
        public IEnumerable<HkShape> CollisionShapes => new[] { CollisionShape }.Concat(ModelParts.Select(p => p.Model.CollisionShape));
        public IEnumerable<string> AssetNames => new[] { AssetName }.Concat(ModelParts.Select(p => p.Model.AssetName));

        public bool TryGetDummy(string name, out MyModelDummy dummy) => Dummies.TryGetValue(name, out dummy);

        public List<MyMesh> GetMeshList() => Meshes;

        /// <summary>
        /// Both overloads of the line test always report no hit in this stub (result stays as given
        /// here, or null in the overload below), unlike the engine's model, which tests the line
        /// against its triangles and fills in the hit.
        /// </summary>
        public bool GetIntersectionWithLine(ref LineD line, ref MyIntersectionResultLineTriangle result, IntersectionFlags flags = IntersectionFlags.ALL_TRIANGLES) => false;

        public bool GetIntersectionWithLine(ref LineD line, out MyIntersectionResultLineTriangleEx? result, IntersectionFlags flags = IntersectionFlags.ALL_TRIANGLES)
        {
            result = null;
            return false;
        }
    }

    // The models known by asset name. A model is made on first request and kept; games or tests fill in its data.
    public static class MyModels
    {
        private static readonly Dictionary<string, MyModel> s_models = new Dictionary<string, MyModel>(StringComparer.OrdinalIgnoreCase);

        public static MyModel GetModel(string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
                return null;
            lock (s_models)
            {
                if (!s_models.TryGetValue(assetName, out var model))
                    s_models[assetName] = model = new MyModel(assetName);
                return model;
            }
        }

        public static MyModel GetModelOnlyData(string assetName, object options = null) => GetModel(assetName);

        public static MyModel GetModelOnlyDummies(string assetName) => GetModel(assetName);
    }
}
