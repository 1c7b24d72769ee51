// Stand-in for the engine's Sandbox.Game.EntityComponents.AI: the AI controller component base, which passes its container and scene steps to its subclasses.
using VRage.Game.Components;

namespace Sandbox.Game.EntityComponents.AI
{
    public class MyAiControllerComponent : MyEntityComponent
    {
        public override void OnBeforeRemovedFromContainer()
        {
            OnBeforeRemovedFromContainerInternal();
            base.OnBeforeRemovedFromContainer();
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            OnAddedToSceneInternal();
        }

        protected virtual void OnBeforeRemovedFromContainerInternal()
        {
        }

        protected virtual void OnAddedToSceneInternal()
        {
        }
    }
}
