using System.Collections.Generic;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Physics;
using VRage.ObjectBuilders.Scene;

namespace Medieval.ObjectBuilders.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PhysicsConstraintGroup : MyObjectBuilder_Group
  {
    public List<MyObjectBuilder_Constraint> Constraints;
  }
}
