/*
 * Builds the rope links an entity creates. Each link pairs two dummy specs with a rope constraint
 * definition resolved by id. A link whose definition cannot be found is logged and skipped.
 * Loading fails only when no link survives. The MyDependency attribute loads rope constraint
 * definitions before this one.
 */
using System.Collections.Generic;
using Medieval.Definitions.Physics;
using ObjectBuilders.Components;
using VRage.Components;
using VRage.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;

namespace Medieval.Definitions.Entities
{
    [MyDefinitionType(typeof(MyObjectBuilder_EntityRopeComponentDefinition))]
    [MyDependency(typeof(MyRopeConstraintDefinition))]
    public class MyEntityRopeComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Holds only the connections that resolved; it is filled during Init.
        /// </summary>
        public readonly List<RopeConnection> RopeConnections = new List<RopeConnection>();
        public class RopeConnection
        {
            public readonly MyDummySpec From;
            public readonly MyDummySpec To;
            public readonly MyRopeConstraintDefinition RopeDef;
            /// <summary>
            /// Throws InitializationException when the rope definition id is unknown; Init catches
            /// this and skips the entry.
            /// </summary>
            public RopeConnection(MyObjectBuilder_EntityRopeComponentDefinition.RopeConnection ob)
            {
                From = new MyDummySpec(ob.From);
                To = new MyDummySpec(ob.To);

                if (!MyDefinitionManager.TryGet(ob.RopeDefinition, out RopeDef))
                    throw new InitializationException($"Rope def {ob.RopeDefinition} does not exist.");
            }
        }
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            foreach (var ropeConn in ((MyObjectBuilder_EntityRopeComponentDefinition)builder).RopeConnections)
            {
                // Only InitializationException is caught; any other exception thrown while
                // building a connection ends Init.
                try
                {
                    RopeConnections.Add(new RopeConnection(ropeConn));
                }
                catch (InitializationException e)
                {
                    MyDefinitionBase.Log.Error(
                        $"Cannot add rope connection: {ropeConn}: {e}");
                }
            }

            // Example: 3 connections listed and 2 with unknown rope definitions keep 1 and load.
            // If all 3 are unknown, this throws.
            if (RopeConnections.Count == 0)
                throw new InitializationException("No valid rope connections defined.");
        }
    }
}
