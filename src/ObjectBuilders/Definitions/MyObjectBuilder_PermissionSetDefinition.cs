/*
 * A named permission set. Each permission has an allowed flag plus optional per-group allowed
 * flags, and a set can be flagged as the default.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PermissionSetDefinition : MyObjectBuilder_DefinitionBase
  {
    public bool IsDefault;
    [XmlArrayItem("Permission")]
    public List<PermissionDef> Permissions;

    public class PermissionDef
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public bool Allowed;
      /// <summary>
      /// Starts as an empty list. Group elements sit directly under Permission, with no wrapper.
      /// </summary>
      [XmlElement("Group")]
      public List<PermissionGroupDef> Groups = new List<PermissionGroupDef>();
    }

    public class PermissionGroupDef
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public bool Allowed;
    }
  }
}
