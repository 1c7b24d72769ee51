using Medieval.ObjectBuilders.Definitions.Components.Respawn;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Components.Respawn
{
    /// <summary>
    /// Baseline entity respawn definition component.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_EntityRespawnComponentDefinition))]
    public class MyEntityRespawnComponentDefinition : MyEntityComponentDefinition
    {
        #region Builder
        /// <summary>
        /// Holds the builder's array as is; DestructionEvents wraps this same array on every read.
        /// </summary>
        private string[] m_destructionEvents;

        /// <summary>
        /// Events to be targeted with the respawn functionality.
        /// </summary>
        public CollectionReader<string> DestructionEvents => new CollectionReader<string>(m_destructionEvents);

        /// <summary>
        /// Name of the camera dummy.
        /// </summary>
        public string CameraDummy { get; private set; }

        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_EntityRespawnComponentDefinition ob = (MyObjectBuilder_EntityRespawnComponentDefinition)builder;
            // A null array from the builder is kept as null here.
            m_destructionEvents = ob.DestructionEvents;
            // Taken as given from the builder; no default is applied when it is absent.
            CameraDummy = ob.CameraDummy;
        }
        #endregion
    }
}
