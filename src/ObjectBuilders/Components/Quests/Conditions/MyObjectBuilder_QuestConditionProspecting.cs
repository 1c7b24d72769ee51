/*
 * Quest condition builder that can save an ore deposit position and material. Both are nullable,
 * so either may be left unset independently.
 */
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Components.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestConditionProspecting : MyObjectBuilder_QuestConditionBase
  {
    public Vector3D? OreDepositPosition;
    public SerializableDefinitionId? OreDepositMaterial;
  }
}
