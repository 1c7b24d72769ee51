// Stand-in for the engine's VRage.Models: the parts of compound models, fractured models made from a model's parts, and dummy lookup.
using System.Collections.Generic;
using System.Linq;
using VRage.Game.Models;
using VRageMath;
using VRageRender.Import;

namespace VRage.Models
{
    public struct MyModelPart
    {
        public MyModel Model;
        public Matrix Matrix;

        public MyModelPart(MyModel model, Matrix matrix)
        {
            Model = model;
            Matrix = matrix;
        }
    }

    public class MyFracturedCompoundModel : MyModel
    {
        public MyFracturedCompoundModel(MyModel originalModel) : base(originalModel?.AssetName)
        {
            OriginalModel = originalModel;
            if (originalModel != null)
            {
                BoundingBox = originalModel.BoundingBox;
                ModelParts.AddRange(originalModel.ModelParts);
            }
        }

        public MyModel OriginalModel { get; }
        public List<MyModelPart> ModelPartsList => ModelParts;
    }

    public class MyFracturedModelFactory
    {
        public static readonly MyFracturedModelFactory Static = new MyFracturedModelFactory();

        public MyModel Create(object owner, MyModel model, bool cache) => model == null ? null : new MyFracturedCompoundModel(model);
    }

    public static class MyModelExtensions
    {
        public static bool TryGetDummy(IMyModel model, string name, out MyModelDummy dummy)
        {
            dummy = model?.Dummies.FirstOrDefault(d => d.Name == name);
            return dummy != null;
        }
    }
}
