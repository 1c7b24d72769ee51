/*
 * Tags an entity with an id string taken from its definition and registers the component with the
 * session's unique-entity system when the entity enters the scene. If that system is absent,
 * nothing is registered.
 */
using Medieval.Definitions;
using Medieval.GameSystems;
using ObjectBuilders.Components;
using Sandbox.Game;
using Sandbox.Game.World;
using VRage.Game;
using VRage.Game.Components;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_UniqueEntityComponent))]
    public class MyUniqueEntityComponent : MyEntityComponent
    {
        public MyStringId Tag;

        public override string DebugName { get { return "Unique Entity"; } }

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            // The cast throws InvalidCastException if the definition is not a
            // MyUniqueEntityComponentDefinition.
            var def = (MyUniqueEntityComponentDefinition)definition;
            Tag = def.Tag;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            var sys = MySession.Static.Components.Get<MyUniqueEntitySystem>();
            if (sys != null)
                sys.Register(this);
        }
    }
}
