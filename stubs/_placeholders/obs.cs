// Placeholders of part "obs" for types owned by other parts; the lead deletes this folder.
using System;

namespace VRage
{
  public struct MyAnimationCollisionBoneDesc { }
}

namespace VRage.Components
{
  public enum MyValueEventThreshold { A }
}

namespace VRage.ObjectBuilders.Definitions
{
  public struct TimeDefinition { }
}

namespace VRage.ObjectBuilders.Definitions.Inventory
{
  public struct DefinitionTagId { }
}

namespace VRage.ObjectBuilders.Definitions.Grid
{
  public enum MyMountpointRule { A }
}

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
  public class ActionCostDefinition { }
  public class EffectOperationDefinition { }
  public class WeaponEffectDefinition { }
}

namespace VRage.Game
{
  public class MyObjectBuilder_HavokConstraintDefinition : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_ChatSenderDefinition : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_CharacterPickupComponentDefinition : MyObjectBuilder_EntityComponentDefinition { }
}
