// Stand-in for the engine's Sandbox.Game.EntityComponents.AI: the AI controller component base, which passes its container and scene steps to its subclasses and keeps the movement state reported to it.
using Sandbox.Game.Entities;
using VRage.Game.Components;

namespace Sandbox.Game.EntityComponents.AI
{
    public class MyAiControllerComponent : MyEntityComponent
    {
        public MyAIMovementState MovementState { get; private set; }

        protected virtual void OnMovementStateChanged(MyAIMovementState state) => MovementState = state;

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
