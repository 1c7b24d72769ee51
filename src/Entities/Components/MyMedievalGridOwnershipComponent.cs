/*
 * Finds the owner of this grid's blocks from planet area ownership. It takes the centre of the
 * grid's world bounding box, finds the nearest planet, turns the position relative to that
 * planet's centre into an area id, and returns that area's owner. It returns 0 when there is no
 * planet or when either planet component is missing.
 */
using Medieval.Definitions;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using ObjectBuilders.Components;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents;
using VRage.Game.Components;
using VRageMath;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_MedievalGridOwnershipComponent))]
    public class MyMedievalGridOwnershipComponent : MyGridOwnershipComponentBase
    {
        public override long GetBlockOwnerId()
        {
            var gpos = Entity.PositionComp.WorldAABB.Center;
            // The explicit cast lets null through to the check below, but a closest object that is
            // not a MyPlanet throws InvalidCastException.
            var closestPlanet = (MyPlanet)MyGamePruningStructureSandbox.GetClosestPlanet(gpos);
            if (closestPlanet == null)
                return 0;

            closestPlanet.Components.TryGet<MyPlanetAreasComponent>(out var planetAreas);
            if (planetAreas == null)
                return 0;

            closestPlanet.Components.TryGet<MyPlanetAreaOwnershipComponent>(out var planetAreaOwner);
            if (planetAreaOwner == null)
                return 0;

            long area = planetAreas.GetArea(gpos - closestPlanet.PositionComp.GetPosition());
            return planetAreaOwner.GetAreaOwner(area);
        }
    }
}
