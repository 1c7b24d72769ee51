/*
 * Plays an emote by sending the chat command from the toolbar item's animation definition.
 * Activate refuses, returning false, when there is no definition, when the local character wants
 * combat mode, when either hand holds an item whose definition disallows emotes, or when the
 * animation trigger is blank. Otherwise it sends the command and returns true.
 */
using Medieval.Entities.Components.Combat;
using Sandbox;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.GameSystems.Chat;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.World;
using VRage.Game;
using VRage.Game.Definitions.Animation;
using VRage.Utils;

namespace Medieval.GUI.Toolbar
{
    [MyToolbarItemDescriptor(typeof(MyObjectBuilder_ToolbarItemAnimation))]
    class MyToolbarItemAnimation : MyToolbarItemDefinition
    {
        public override bool Activate()
        {
            if (Definition == null)
                return false;

            // With no local character, the null-conditional yields null, so the combat and hand
            // checks are skipped.
            var combatComponent = MySession.Static.LocalCharacter?.Get<MyCombatComponent>();
            if (combatComponent != null && combatComponent.WantsCombatMode)
            {
                return false;
            }

            var handItemsComponent = MySession.Static.LocalCharacter?.Get<MyCharacterHandItemsComponent>();
            if (handItemsComponent != null)
            {
                if (handItemsComponent.MainHand != null && handItemsComponent.MainHand.GetDefinition().AllowEmotes == false)
                {
                    return false;
                }
                if (handItemsComponent.OffHand != null && handItemsComponent.OffHand.GetDefinition().AllowEmotes == false)
                {
                    return false;
                }
            }

            // The cast assumes the item's definition is an animation definition; any other
            // definition type throws here.
            var animDefinition = (MyAnimationDefinition)Definition;
            // The trigger must be set, even though only the chat command is sent.
            if (string.IsNullOrWhiteSpace(animDefinition.AnimationTrigger))
                return false;

            // Without a local character nothing is sent, yet Activate still returns true.
            if (MySession.Static.LocalCharacter != null)
                MyChatSystem.Static.SendMessage(animDefinition.ChatCommand);

            return true;
        }

        public override MyToolbarItem.UpdateResult Update(MyToolbar toolbar)
        {
            // Update always reports failure, whatever the toolbar state.
            return MyToolbarItem.UpdateResult.Failed;
        }
    }
}
