/*
 * Pools ore deposit helpers for one planet: it hands out a pooled helper, or a new one when the
 * pool is empty, and takes helpers back, with each pool access under a lock on the list.
 */
using System.Collections.Generic;
using Medieval.GameSystems.Mining;
using Medieval.ObjectBuilders.Components.Planet;
using Sandbox.Game.Entities;
using VRage.Game.Components;

namespace Medieval.Entities.Components.Planet;

[MyComponent(typeof(MyObjectBuilder_PlanetDepositHelperComponent))]
public class MyPlanetDepositHelperComponent : MyEntityComponent
{
    private List<MyOreDepositHelper> m_helpers = new List<MyOreDepositHelper>();
    private MyPlanet m_planet;

    public override void OnAddedToContainer()
    {
        base.OnAddedToContainer();
        m_planet = Entity as MyPlanet;
        if (m_planet == null)
        {
            // Attached to anything other than a planet, the component detaches itself, and
            // GetDepositHelper then returns null.
            Container.Remove(this);
        }
    }

    public MyOreDepositHelper GetDepositHelper()
    {
        if (m_planet == null)
        {
            return null;
        }
        lock (m_helpers)
        {
            if (m_helpers.Count > 0)
            {
                var result = m_helpers[0];
                m_helpers.RemoveAt(0);
                return result;
            }
        }
        return new MyOreDepositHelper(m_planet);
    }

    public void EnqueueDepositHelper(MyOreDepositHelper helper)
    {
        // Helpers for another planet and helpers already pooled are not added, so a helper is
        // never in the pool twice.
        if (helper.Planet != m_planet) return;
        lock (m_helpers)
        {
            if (m_helpers.Contains(helper)) return;
            m_helpers.Add(helper);
        }
    }
}
