// Stand-in for the engine's VRage.Components.Entity.Destruction: the fracturing component, which keeps the pieces removed; nothing breaks apart.
using System.Collections.Generic;
using VRage.Game.Components;
using VRage.Game.Entity;

namespace VRage.Components.Entity.Destruction
{
    public class MyEntityFracturingComponent : MyEntityComponent
    {
        private readonly HashSet<uint> m_removedPieces = new HashSet<uint>();

        public IReadOnlyCollection<uint> RemovedPieces => m_removedPieces;

        public void RemoveFracturedPiecesSync(List<uint> shapeKeys) => m_removedPieces.UnionWith(shapeKeys);

        // Splits the pieces off into a new entity: as no shape is fractured, none is made.
        public void SplitByShapeKeysSync(List<uint> shapeKeys, ref MyEntity entity) => entity = null;
    }
}
