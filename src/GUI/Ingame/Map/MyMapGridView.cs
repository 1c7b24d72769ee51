/*
 * Stores the cells row by row in one flat array indexed y * width + x and searches that array
 * linearly to find a cell id or its position. It builds its render layers from the map view's
 * layer builders through the layer factory.
 */
using System;
using System.Collections.Generic;
using Medieval.GUI.Ingame.Map.RenderLayers;
using ObjectBuilders.Definitions.GUI.Map;
using VRageMath;

namespace Medieval.GUI.Ingame.Map
{
    /// <summary>
    /// One zoom level of the planet map: a grid of packed area or region ids, row by row, the
    /// selected cell and the render layers drawn over it.
    /// </summary>
    public class MyMapGridView
    {
        public readonly Vector2I Size;
        public readonly long[] Data;
        public readonly List<IMyMapRenderLayer> RenderLayers = new List<IMyMapRenderLayer>();

        public MyPlanetMapZoomLevel Zoom { get; set; }

        public Vector2I SelectedCell { get; set; }

        public MyMapGridView(Vector2I size)
        {
            Size = size;
            Data = new long[size.X * size.Y];
        }

        public long this[int x, int y]
        {
            // For example, with Size (4, 3), cell (1, 2) sits at index 2 * 4 + 1 = 9. Coordinates
            // are not checked beyond the array's own bounds.
            get => Data[y * Size.X + x];
            set => Data[y * Size.X + x] = value;
        }

        public void Init(MyPlanetMapControl map, MapView view)
        {
            if (view?.Layers == null)
                return;

            foreach (var builder in view.Layers)
            {
                var layer = MyPlanetMapRenderLayerBase.Factory.CreateInstance(builder.TypeId);
                // Layer types the factory cannot create are skipped instead of failing the whole
                // view.
                if (layer == null)
                    continue;
                layer.Init(map, this, builder);
                RenderLayers.Add(layer);
            }
        }

        public void ResetData()
        {
            Array.Clear(Data, 0, Data.Length);
        }

        public bool ContainsCell(long id) => Array.IndexOf(Data, id) >= 0;

        public bool TryGetCellIdPosition(long id, out Vector2I position)
        {
            int index = Array.IndexOf(Data, id);
            // This inverts the indexer: with width 4, index 9 gives (9 % 4, 9 / 4) = (1, 2). If an
            // id appears more than once, the first occurrence wins.
            position = index < 0 ? default : new Vector2I(index % Size.X, index / Size.X);
            return index >= 0;
        }

        public IMyMapRenderLayer GetLayer(string name)
        {
            foreach (var layer in RenderLayers)
                if (layer.Name == name)
                    return layer;
            return null;
        }

        public T GetLayer<T>() where T : class, IMyMapRenderLayer
        {
            foreach (var layer in RenderLayers)
                if (layer is T found)
                    return found;
            return null;
        }
    }
}
