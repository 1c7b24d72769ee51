/*
 * Named, toggleable layer drawn on the planet map; Init binds it to the map control, view and
 * builder.
 */
using ObjectBuilders.GUI.Map;

namespace Medieval.GUI.Ingame.Map
{
    public interface IMyMapRenderLayer
    {
        bool Visible { get; set; }

        string Name { get; }

        void Draw(float transitionAlpha);

        void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder);
        void OnRemoving();
    }
}
