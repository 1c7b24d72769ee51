/*
 * Holds the keychain system's single setting, the number of lists each player may have, read from
 * the object builder during Init.
 */
using ObjectBuilders.Definitions;
using Sandbox.Definitions;
using System;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;

namespace Medieval.Definitions.GameSystems
{
    [MyDefinitionType(typeof(MyObjectBuilder_KeychainSystemDefinition))]
    public class MyKeychainSystemDefinition : MySessionComponentDefinition
    {
        /// <summary>
        /// The value 3 holds only until Init runs, which always overwrites it with the builder's
        /// value.
        /// </summary>
        public Int32 ListsPerPlayer = 3;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_KeychainSystemDefinition;

            ListsPerPlayer = ob.ListsPerPlayer;
        }
    }
}
