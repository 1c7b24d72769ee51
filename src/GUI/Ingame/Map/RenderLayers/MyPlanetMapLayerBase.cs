/*
 * Provides the shared base for planet map render layers, plus the attribute that registers each
 * layer class with a factory under the object builder type it is built from. Init stores the map
 * control and grid view that subclasses draw through, then copies visibility and name from the
 * builder. Setting Visible calls OnEnable only when the value actually changes.
 */
using ObjectBuilders.GUI.Map;
using Sandbox.Graphics;
using System;
using VRage.Factory;
using VRage.Game.Common;
using VRage.Game.Components;
using VRageMath;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyFactorable(typeof(MyObjectFactory<MyMapRenderLayerAttribute, MyPlanetMapRenderLayerBase>))]
    public abstract class MyPlanetMapRenderLayerBase : IMyMapRenderLayer
    {
        /// <summary>
        /// This is the shared factory over classes tagged with MyMapRenderLayerAttribute.
        /// </summary>
        public static MyObjectFactory<MyMapRenderLayerAttribute, MyPlanetMapRenderLayerBase> Factory => MyObjectFactory<MyMapRenderLayerAttribute, MyPlanetMapRenderLayerBase>.Get();

        protected MyPlanetMapControl Map;

        protected MyMapGridView View;

        private bool m_visible;
        public abstract void Draw(float transitionAlpha);

        public virtual void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            Map = map;
            View = view;
            // The field starts false, so a builder marked visible triggers OnEnable(true) here.
            // That happens after Map and View are set, but before Name and before the subclass's
            // own Init code runs.
            Visible = builder.Visible;
            Name = builder.Name;
        }

        public virtual void OnRemoving()
        { }

        public virtual void OnEnable(bool enabled)
        { }

        public bool Visible
        {
            get
            {
                return m_visible;
            }
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    OnEnable(value);
                }
            }
        }

        public string Name { get; private set; }
    }

    public class MyMapRenderLayerAttribute : VRage.Game.Common.MyFactoryTagAttribute
    {
        public MyMapRenderLayerAttribute(Type objectBuilderType, bool mainBuilder = true)
            : base(objectBuilderType, mainBuilder)
        {
        }
    }
}
