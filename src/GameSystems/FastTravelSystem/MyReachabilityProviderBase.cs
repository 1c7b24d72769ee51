/*
 * Base type for providers that each add reachability flags to a player's per-face grid of planet
 * areas. The factory builds a provider from the object builder type given in a class's
 * MyReachabilityProvider attribute. Init must run before FillReachability, because subclasses read
 * the owning component through Reachability.
 */
using Medieval.Entities.Components.Planet;
using ObjectBuilders;
using VRage;
using VRage.Factory;
using VRage.Game.Common;

namespace Medieval.GameSystems.FastTravelSystem
{
    [MyFactorable(typeof(MyObjectFactory<MyReachabilityProviderAttribute, MyReachabilityProviderBase>))]
    public abstract class MyReachabilityProviderBase
    {
        /// <summary>
        /// The owning Reachability component.
        /// </summary>
        protected MyPlanetReachabilityComponent Reachability;

        /// <summary>
        /// Implementations return early on a null grid and change cells in place.
        /// </summary>
        public abstract void FillReachability(long playerId, MyReachabilityData[][] data);

        public virtual void Init(MyPlanetReachabilityComponent reachability, MyObjectBuilder_ReachabilityProviderBase builder) {
            Reachability = reachability;
        }
        public static MyObjectFactory<MyReachabilityProviderAttribute, MyReachabilityProviderBase> Factory {
            get { return MyObjectFactory<MyReachabilityProviderAttribute, MyReachabilityProviderBase>.Get(); }
        }
    }

    public class MyReachabilityProviderAttribute : MyFactoryTagAttribute
    {
        public MyReachabilityProviderAttribute(System.Type objectBuilderType, bool mainBuilder = true)
            : base(objectBuilderType, mainBuilder) { }
    }
}
