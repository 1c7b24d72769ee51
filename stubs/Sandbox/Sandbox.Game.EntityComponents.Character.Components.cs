// Stand-in for the engine's Sandbox.Game.EntityComponents.Character.Components: the character use component (plain: its use steps do nothing).
using VRage.Game.Components;

namespace Sandbox.Game.EntityComponents.Character.Components
{
    public class MyCharacterUseComponent : MyEntityComponent
    {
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
