// Stand-in for the engine's Sandbox.Game.EntityComponents.Character.Components: the character use component, which the Use control (action CharacterUse) on its controller's input context drives: a new press uses, holding continues, letting go finishes.
using Sandbox.Game.EntityComponents;
using VRage.Game.Components;
using VRage.Game.Input;
using VRage.Input.Input;
using VRage.Utils;

namespace Sandbox.Game.EntityComponents.Character.Components
{
    public class MyCharacterUseComponent : MyEntityComponent
    {
        private static readonly MyStringHash UseAction = MyStringHash.GetOrCompute("CharacterUse");

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            Container.Get<MyEntityControllerComponent>()?.InputContext.RegisterAction(UseAction, MyInputStateFlags.AllKeysFlag, OnUseInput);
        }

        public override void OnRemovedFromScene()
        {
            Container.Get<MyEntityControllerComponent>()?.InputContext.UnregisterAction(UseAction);
            base.OnRemovedFromScene();
        }

        private void OnUseInput(ref MyInputContext.ActionEvent action)
        {
            if ((action.Flags & MyInputStateFlags.IsNewPressed) == MyInputStateFlags.IsNewPressed)
                Use();
            else if ((action.Flags & MyInputStateFlags.Pressed) != 0)
                UseContinues();
            else if ((action.Flags & MyInputStateFlags.IsNewReleased) == MyInputStateFlags.IsNewReleased)
                UseFinished();
        }

        /// <summary>
        /// Empty here, as are UseContinues and UseFinished, so pressing Use reaches no object; the
        /// engine's component uses the object the character is looking at.
        /// </summary>
        public virtual void Use()
        {
        }

        public virtual void UseContinues()
        {
        }

        public virtual void UseFinished()
        {
        }
    }
}
