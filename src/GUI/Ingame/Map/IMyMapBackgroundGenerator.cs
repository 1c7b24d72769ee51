/*
 * Produces map backgrounds per planet face: start a full calculation with optional completion and
 * progress callbacks, check whether a face's kingdom map is ready, fetch kingdom or region maps,
 * and tune parallel jobs.
 */
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Map
{
    public interface IMyMapBackgroundGenerator
    {
        void StartCalculateAll(System.Action completion = null, System.Action<float> progress = null, bool regenerate = false);

        bool IsKingdomReady(Base6Directions.Direction face);
        string GetKingdomMap(Base6Directions.Direction face);
        void GetRegionMap(Base6Directions.Direction face, long regionId, out string path, out Rectangle cropRegion);

        int MaxParallelJobs { get; set; }
        int PriorityKingdom { get; set; }
    }
}
