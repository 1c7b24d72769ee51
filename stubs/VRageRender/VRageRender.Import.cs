// Stand-in for the engine's VRageRender.Import: a model dummy (name, matrix, custom data).
using System.Collections.Generic;
using VRageMath;

namespace VRageRender.Import
{
    public class MyModelDummy
    {
        public string Name;
        public Matrix Matrix;
        public Dictionary<string, object> CustomData = new Dictionary<string, object>();
    }
}
