using Sandbox.Engine.Voxels;
using Sandbox.Game.Entities;
using System.Collections.Generic;
using VRage.Voxels;
using VRageMath;

namespace Medieval.GameSystems.Mining
{
    /// <summary>
    /// A helper that manages ore deposits and exposes information about them.
    /// </summary>
    public class MyOreDepositHelper
    {
        private MyPlanet m_planet;
        private MyPlanetMaterialProvider.OreDepositScanner m_scanner;

        /// <summary>The planet this helper queries.</summary>
        public MyPlanet Planet { get { return m_planet; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="MyOreDepositHelper"/> class.
        /// </summary>
        /// <param name="planet">The planet to get data from.</param>
        public MyOreDepositHelper (MyPlanet planet) {
            m_planet = planet;
            // The scanner is taken once here, so every later query uses the material provider the
            // planet had at construction.
            m_scanner = m_planet.Provider.Material.GetScanner();
        }

        /// <summary>
        /// Provides a collection of ore deposits contained in the specified range. The input point need not be on the
        /// surface.
        /// </summary>
        /// <param name="worldPos">The world position to query from.</param>
        /// <param name="range">The radius around the given point to check, in meters.</param>
        /// <returns>A list of ore deposits intersecting this range.</returns>
        public IEnumerable<MyOreDeposit> GetDepositsInRange(Vector3D worldPos, float range) {

            // The scanner works in the planet's local frame, so the world point is brought into it
            // first; the scale-free inverse keeps range in meters.
            var localPos = Vector3D.Transform(worldPos, m_planet.PositionComp.WorldMatrixInvScaled);
            // The range is truncated to whole meters, so 12.9 queries 12; a range under 1 queries
            // 0.
            foreach (var deposit in m_scanner.GetOreDepositsInRange((Vector3)localPos, (int)range)) {
                // A new deposit object is built on every enumeration, so a cached initial count
                // does not carry over between calls.
                yield return new MyOreDeposit(deposit.Material, deposit.StorageBounds, m_planet);
            }
        }
    }
}
