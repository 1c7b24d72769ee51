/*
 * Reads a fuel component definition that maps item definition ids to how long each burns. It also
 * records which inventory holds the fuel. The lookup dictionary uses the definition id comparer.
 */
using System;
using System.Collections.Generic;
using Medieval.ObjectBuilders.Definitions.Crafting;
using VRage.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace Medieval.Definitions.Crafting
{
    /// <summary>
    /// Definition it represents the fuel a furnace can burn
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_FuelComponentDefinition))]
    public class MyFuelComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Collection of definitions and the amount of time they fuel the reactor for
        /// </summary>
        public IReadOnlyDictionary<MyDefinitionId, TimeSpan> FuelTimes => m_fuelTimes;

        /// <summary>
        /// Name of the inventory fuel is taken from, as a hash.
        /// </summary>
        public MyStringHash FuelInventory { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var objBuilder = (MyObjectBuilder_FuelComponentDefinition)builder;

            FuelInventory = MyStringHash.GetOrCompute(objBuilder.FuelInventory);

            // Logs and returns early after FuelInventory is set; FuelTimes then keeps whatever it
            // held, which is empty on a new instance.
            if (objBuilder.FuelTimes == null || objBuilder.FuelTimes.Length == 0)
            {
                MyDefinitionBase.Log.Error($"Fuel component {objBuilder.Id} without fuel times specified.");
                return;
            }

            // Clears the map so a repeated Init does not keep entries from an earlier builder.
            m_fuelTimes.Clear();

            foreach (var t in objBuilder.FuelTimes)
            {
                // A duplicate id overwrites the earlier one. For example, two entries for the same
                // item with 10 s and 20 s leave 20 s.
                m_fuelTimes[t.Id] = (TimeSpan)t.Time.Value;
            }
        }

        private Dictionary<MyDefinitionId, TimeSpan> m_fuelTimes = new Dictionary<MyDefinitionId, TimeSpan>(MyDefinitionId.Comparer);
    }
}
