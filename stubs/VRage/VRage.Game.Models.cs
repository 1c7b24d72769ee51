// Stand-in for the engine's VRage.Game.Models: models as plain data (asset name, bounds, dummies); nothing is loaded or drawn.
using System.Collections.Generic;
using VRageMath;
using VRageRender.Import;

namespace VRage.Game.Models
{
    public interface IMyModel
    {
        string AssetName { get; }
        BoundingBox BoundingBox { get; }
    }

    public class MyModel : IMyModel
    {
        public MyModel(string assetName) { AssetName = assetName; }

        public string AssetName { get; }
        public BoundingBox BoundingBox { get; set; }
        public Dictionary<string, MyModelDummy> Dummies { get; } = new Dictionary<string, MyModelDummy>();

        public bool TryGetDummy(string name, out MyModelDummy dummy) => Dummies.TryGetValue(name, out dummy);
    }
}
