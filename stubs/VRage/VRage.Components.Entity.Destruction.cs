// Stand-in for the engine's VRage.Components.Entity.Destruction: the fracturing component, which takes pieces out of its entity's fractured model and splits pieces off into a copy of its entity, and is saved with the pieces taken out (loaded, its entity's model is fractured without them).
using System.Collections.Generic;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Models;
using VRageMath;

namespace VRage.Components.Entity.Destruction
{
    public class MyObjectBuilder_EntityFracturingComponent : MyObjectBuilder_EntityComponent
    {
        public List<uint> RemovedPieces = new List<uint>();
    }

    [MyComponent(typeof(MyObjectBuilder_EntityFracturingComponent))]
    public class MyEntityFracturingComponent : MyEntityComponent
    {
        private readonly HashSet<uint> m_removedPieces = new HashSet<uint>();

        public IReadOnlyCollection<uint> RemovedPieces => m_removedPieces;

        public override bool IsSerialized => true;

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_EntityFracturingComponent)base.Serialize(copy);
            builder.RemovedPieces.AddRange(m_removedPieces);
            return builder;
        }

        // Loaded with pieces taken out, its entity's model is fractured without them.
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            var removed = ((MyObjectBuilder_EntityFracturingComponent)builder).RemovedPieces;
            if (removed.Count == 0)
                return;
            var model = (MyFracturedCompoundModel)MyFracturedModelFactory.Static.Create(this, Entity.Model, false);
            RemovePieces(model, removed.Contains);
            Entity.Components.Get<MyModelComponent>().SetModel(model);
        }

        // A piece's shape key is its index among the model's parts; a removed part keeps its place with no model.
        public void RemoveFracturedPiecesSync(List<uint> shapeKeys)
        {
            m_removedPieces.UnionWith(shapeKeys);
            if (Entity?.Model is MyFracturedCompoundModel model)
                RemovePieces(model, key => shapeKeys.Contains(key));
        }

        // Splits the pieces off into a new entity: a copy of this one (made from its builder) whose fractured model
        // keeps only those pieces, which this one's model loses.
        public void SplitByShapeKeysSync(List<uint> shapeKeys, ref MyEntity entity)
        {
            entity = null;
            if (!(Entity?.Model is MyFracturedCompoundModel model) || Entity.Scene == null)
                return;
            var builder = Entity.GetObjectBuilder(true);
            builder.EntityId = 0;
            entity = Entity.Scene.CreateEntity(Entity.Definition?.Id ?? default, builder);
            var split = (MyFracturedCompoundModel)MyFracturedModelFactory.Static.Create(this, model.OriginalModel, false);
            entity.Components.Get<MyEntityFracturingComponent>().RemovePieces(split, key => !shapeKeys.Contains(key));
            entity.Components.GetOrAdd<MyModelComponent>().SetModel(split);
            RemoveFracturedPiecesSync(shapeKeys);
            Entity.Scene.ActivateEntity(entity);
        }

        // The model's box is that of the parts left; the pieces taken out are kept.
        private void RemovePieces(MyFracturedCompoundModel model, System.Func<uint, bool> removed)
        {
            var box = BoundingBox.CreateInvalid();
            for (var i = 0; i < model.ModelPartCount; i++)
            {
                var part = model.ModelPartsList[i];
                if (part.Model != null && removed((uint)i))
                {
                    m_removedPieces.Add((uint)i);
                    model.ModelPartsList[i] = new MyModelPart(null, part.Matrix);
                    model.SetPartEnabled(i, false);
                }
                else if (part.Model != null)
                    box.Include(part.Model.BoundingBox.Transform(ref part.Matrix));
            }
            if (box.Min.X <= box.Max.X)
                model.BoundingBox = box;
        }
    }
}
