// Placeholders of part "obs" for types owned by other parts; the lead deletes this folder.
using System;

namespace VRage.Utils
{
  public struct MyStringId
  {
    public static MyStringId GetOrCompute(string s) => default;
  }
}

namespace VRage
{
  public struct SerializableVector3 { }
  public struct MyAnimationCollisionBoneDesc { }
}

namespace VRage.Components
{
  public enum MyValueEventThreshold { A }
}

namespace VRage.Library.Utils
{
  public enum InterpolationMethod { A }
}

namespace VRage.Game.Entity.UseObject
{
  public enum UseActionEnum { A }
}

namespace VRage.ObjectBuilder
{
  public class MySerializableList<T> : System.Collections.Generic.List<T> { }
}

namespace VRage.ObjectBuilders
{
  public abstract class MyObjectBuilder_Base { }
  public struct SerializableDefinitionId
  {
    public bool IsNull() => true;
  }
  public class MyObjectBuilderDefinitionAttribute : Attribute
  {
    public MyObjectBuilderDefinitionAttribute(string obsolete = null) { }
  }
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
  public enum MyRotationMode { A }
  public enum MyMountpointRule { A }
  public enum BlockSideEnum { A }
  public struct PlacementSettings { }
}

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
  public class MultiplierValue { }
  public class ActionCostDefinition { }
  public class EffectOperationDefinition { }
  public class WeaponEffectDefinition { }
}

namespace VRage.Game
{
  public class MyObjectBuilder_DefinitionBase : VRage.ObjectBuilders.MyObjectBuilder_Base { }
  public class MyObjectBuilder_VisualDefinitionBase : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_EntityComponentDefinition : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_MultiComponentDefinition : MyObjectBuilder_EntityComponentDefinition { }
  public class MyObjectBuilder_SessionComponentDefinition : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_ToolBehaviorDefinition : MyObjectBuilder_DefinitionBase
  {
    public class ActionDefinition { }
  }
  public class MyObjectBuilder_HandItemBehaviorDefinition : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_InventoryItemDefinition : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_DurableItemDefinition : MyObjectBuilder_InventoryItemDefinition { }
  public class MyObjectBuilder_HandItemDefinition : MyObjectBuilder_DurableItemDefinition { }
  public class MyObjectBuilder_BlockDefinition : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_EntityStatEffectDefinition : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_EntityEffectDefinition : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_HavokConstraintDefinition : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_ChatSenderDefinition : MyObjectBuilder_DefinitionBase { }
  public class MyObjectBuilder_CharacterPickupComponentDefinition : MyObjectBuilder_EntityComponentDefinition { }
}

namespace VRageMath
{
  public struct Vector2
  {
    public Vector2(float x, float y) { }
  }
  public struct Vector3 { }
  public struct Vector3D { }
  public struct Vector3I { }
  public struct Color { }
  public struct Rectangle { }
}
