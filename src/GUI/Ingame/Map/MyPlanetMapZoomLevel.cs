/*
 * The two planet map zoom levels: whole kingdom or single region.
 */
namespace Medieval.GUI.Ingame.Map
{
    public enum MyPlanetMapZoomLevel
    {
        Kingdom,
        Region,
    }
}
