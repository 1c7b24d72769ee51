// Stand-in for the engine's Sandbox.Game.EntityComponents.Character: hand items' behaviors found by [MyHandItemBehavior], the hand items component and the character movement, damage and sound components (plain).
using System;
using System.Collections.Generic;
using Sandbox.Definitions.Equipment;
using Sandbox.Game.Inventory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Utils;

namespace Sandbox.Game.EntityComponents.Character
{
    public enum MyHandItemActionEnum
    {
        None,
        Primary,
        Secondary,
        Tertiary,
        Alternative,
        PrimaryAction = Primary,
        ActionPrimary = Primary,
        PRIMARY = Primary,
        ActionSecondary = Secondary,
        TARGET = Secondary,
    }

    public abstract class MyHandItemBehaviorBase
    {
    }

    public abstract class MyToolBehaviorBase : MyHandItemBehaviorBase
    {
    }

    public class MyHandItemBehaviorAttribute : VRage.Game.Common.MyFactoryTagAttribute
    {
        public MyHandItemBehaviorAttribute(Type objectBuilderType, bool mainBuilder = true) : base(objectBuilderType, mainBuilder)
        {
        }
    }

    public class MyCharacterHandItemsComponent : MyEntityComponent
    {
    }

    public class MyCharacterMovementComponent : MyEntityComponent
    {
    }

    public class MyCharacterDamageComponent : MyEntityComponent
    {
    }

    public class MyCharacterSoundComponent : MyEntityComponent
    {
    }
}
