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

        // A set of parts joined to each other.
        public class ConnectedGraphComponent
        {
            public readonly List<int> Parts = new List<int>();
        }

        private readonly HashSet<int> m_disabledParts = new HashSet<int>();

        public MyModel OriginalModel { get; }
        public List<MyModelPart> ModelPartsList => ModelParts;
        public int ModelPartCount => ModelParts.Count;
        public int EnabledModelPartsCount => ModelParts.Count - m_disabledParts.Count;

        public void SetPartEnabled(int index, bool enabled)
        {
            if (enabled)
                m_disabledParts.Remove(index);
            else if (index >= 0 && index < ModelParts.Count)
                m_disabledParts.Add(index);
        }

        // The parts carry no connection data, so the enabled parts make one component.
        public void CheckConnectivity(ref List<ConnectedGraphComponent> components)
        {
            components ??= new List<ConnectedGraphComponent>();
            components.Clear();
            var component = new ConnectedGraphComponent();
            for (var i = 0; i < ModelParts.Count; i++)
                if (!m_disabledParts.Contains(i))
                    component.Parts.Add(i);
            if (component.Parts.Count > 0)
                components.Add(component);
        }

        public void Dispose(object owner) => m_disabledParts.Clear();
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
