/*
 * Draws line-based rope render objects between pairs of model dummies named in the definition.
 * Each end sits on the entity itself or on a default entity taken from the model attachment
 * component. On scene add, and again after every model change, each connection's two dummies are
 * resolved, a render object is created and both ends are positioned; a connection with an
 * unresolved dummy is skipped after an error is logged. Each RopeConnection follows position
 * changes of its two entities, and scene removal destroys every rope and its subscriptions.
 */
using System.Collections.Generic;
using Medieval.Definitions.Entities;
using Medieval.Definitions.Physics;
using ObjectBuilders.Components;
using VRage;
using VRage.Components;
using VRage.Components.Entity;
using VRage.Definitions;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Logging;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Import;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_EntityRopeComponent))]
    [MyDependency(typeof(MyModelAttachmentComponent), Critical = true)]
    public class MyEntityRopeComponent : MyEntityComponent
    {
        private MyEntityRopeComponentDefinition m_definition;
        [Automatic] private readonly MyModelAttachmentComponent m_attachmentComponent = null;
        private readonly List<RopeConnection> m_connections = new List<RopeConnection>();

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyEntityRopeComponentDefinition;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            
            Entity.ModelComp.ModelChanged += HandleModelChange;

            for (int i = 0; i < m_definition.RopeConnections.Count; i++)
            {
                var connection = m_definition.RopeConnections[i];
                var from = GetDummy(connection.From);
                if (from == null)
                    continue;
                var to = GetDummy(connection.To);
                if(to == null)
                    continue;
                var newConnection = new RopeConnection(from.Value, to.Value);
                newConnection.CreateRope(connection.RopeDef);
                newConnection.UpdateRopePositions();
                m_connections.Add(newConnection);
            }
        }

        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();

            Entity.ModelComp.ModelChanged -= HandleModelChange;

            foreach (var connection in m_connections)
            {
                connection.DestroyRope();
            }
            m_connections.Clear();
        }

        /// <summary>
        /// Dummies belong to the model, so every rope is destroyed and rebuilt from the definition
        /// instead of being moved.
        /// </summary>
        private void HandleModelChange(MyModelComponent.ModelChangedArgs modelChangedArgs)
        {
            foreach (var connection in m_connections)
            {
                connection.DestroyRope();
            }
            m_connections.Clear();

            for (int i = 0; i < m_definition.RopeConnections.Count; i++)
            {
                var connection = m_definition.RopeConnections[i];
                var from = GetDummy(connection.From);
                if (from == null)
                    continue;
                var to = GetDummy(connection.To);
                if (to == null)
                    continue;
                var newConnection = new RopeConnection(from.Value, to.Value);
                newConnection.CreateRope(connection.RopeDef);
                newConnection.UpdateRopePositions();
                m_connections.Add(newConnection);
            }
        }

        /// <summary>
        /// With a SubpartName, the end entity is looked up by its hashed name among the attachment
        /// component's default entities; otherwise the entity itself is used. If the attachment
        /// component is null, entity stays null and the dummy lookup below fails with a logged
        /// error.
        /// </summary>
        private MyTuple<MyEntity, MyModelDummy>? GetDummy(MyDummySpec spec)
        {
            MyEntity entity = null;
            if (spec.SubpartName != null)
            {
                if (m_attachmentComponent != null)
                {
                    var foundEntity = m_attachmentComponent.GetDefaultEntity(MyStringHash.GetOrCompute(spec.SubpartName));
                    if (foundEntity == null)
                    {
                        MyLog.Default.Error("Cannot find default entity with name {0}.", spec.SubpartName);
                        return null;
                    }
                    entity = foundEntity;
                }
            }
            else
            {
                entity = Entity;
            }

            MyModelDummy dummy;
            var model = entity?.Model as MyModel;
            if (model == null || !model.Dummies.TryGetValue(spec.Name, out dummy))
            {
                MyLog.Default.Error("Cannot find dummy {0}.", spec);
                return null;
            }

            return new MyTuple<MyEntity, MyModelDummy>(entity, dummy);
        }

        private class RopeConnection
        {
            public readonly MyTuple<MyEntity, MyModelDummy> From;
            public readonly MyTuple<MyEntity, MyModelDummy> To;

            /// <summary>
            /// 0 means no render object exists, and CreateRope, DestroyRope and UpdateRopePositions
            /// all test for it.
            /// </summary>
            public uint RopeRenderObject { get; private set; }

            public RopeConnection(MyTuple<MyEntity, MyModelDummy> from, MyTuple<MyEntity, MyModelDummy> to)
            {
                From = from;
                To = to;
            }

            private void PositionComp_OnPositionChanged(MyPositionComponentBase obj)
            {
                UpdateRopePositions();
            }

            public void CreateRope(MyRopeConstraintDefinition def)
            {
                // Recreating first destroys the old object and its handlers, so a connection never
                // holds two render objects or double subscriptions.
                if (RopeRenderObject != 0)
                {
                    DestroyRope();
                }
                RopeRenderObject = MyRenderProxy.CreateLineBasedObject(def.ColorMetalTexture, def.NormalGlossTexture, def.AddMapsTexture);

                From.Item1.PositionComp.OnPositionChanged += PositionComp_OnPositionChanged;
                To.Item1.PositionComp.OnPositionChanged += PositionComp_OnPositionChanged;
            }

            public void DestroyRope()
            {
                if (RopeRenderObject == 0)
                    return;

                MyRenderProxy.RemoveRenderObject(RopeRenderObject);
                RopeRenderObject = 0;

                // Each end entity's position component is checked separately before its handler is
                // removed.
                if (From.Item1.PositionComp != null)
                {
                    From.Item1.PositionComp.OnPositionChanged -= PositionComp_OnPositionChanged;
                }
                if (To.Item1.PositionComp != null)
                {
                    To.Item1.PositionComp.OnPositionChanged -= PositionComp_OnPositionChanged;
                }
            }

            public void UpdateRopePositions()
            {
                if (RopeRenderObject == 0)
                    return;

                // The dummy's translation is local to its entity, so it is transformed by that
                // entity's world matrix; a dummy at (0,1,0) on an unrotated entity at (10,0,0)
                // gives the world point (10,1,0).
                var worldMatrix = (MatrixD)From.Item1.WorldMatrix;
                Vector3D from = Vector3D.Transform(From.Item2.Matrix.Translation, ref worldMatrix);

                worldMatrix = (MatrixD)To.Item1.WorldMatrix;
                Vector3D to = Vector3D.Transform(To.Item2.Matrix.Translation, ref worldMatrix);

                MyRenderProxy.UpdateLineBasedObject(RopeRenderObject, from, to);
            }
        }
    }
}
