/*
 * Holds a default allow flag for each permission name, plus sets of groups that are explicitly
 * allowed or denied, all built from the builder's permission list. HasPermission resolves a
 * request against that table. A definition flagged as default publishes itself through the static
 * Default property when it is initialized.
 */
using System;
using System.Collections.Generic;
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_PermissionSetDefinition))]
    public class MyPermissionSetDefinition : MyDefinitionBase
    {
        public class PermissionSet
        {
            public bool DefaultValue;
            public HashSet<MyStringHash> AllowedGroups = new HashSet<MyStringHash>();
            public HashSet<MyStringHash> DisallowedGroups = new HashSet<MyStringHash>();
        }
        
        /// <summary>
        /// Keys are MyStringId ids of permission names, so callers must compute ids the same way,
        /// for example with MyStringId.GetOrCompute on the name.
        /// </summary>
        public Dictionary<int, PermissionSet> Permissions = new Dictionary<int, PermissionSet>();

        public static MyPermissionSetDefinition Default
        {
            get;
            private set;
        }
        
        protected override void Init(VRage.Game.MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_PermissionSetDefinition definition = builder as MyObjectBuilder_PermissionSetDefinition;
            foreach (MyObjectBuilder_PermissionSetDefinition.PermissionDef permission in definition.Permissions)
            {
                int permissionId = MyStringId.GetOrCompute(permission.Name).Id;
                // A repeated permission name replaces the earlier entry with a fresh set,
                // discarding that entry's groups.
                Permissions[permissionId] = new PermissionSet();
                Permissions[permissionId].DefaultValue = permission.Allowed;
                foreach (MyObjectBuilder_PermissionSetDefinition.PermissionGroupDef group in permission.Groups)
                {
                    MyStringHash groupHash = MyStringHash.GetOrCompute(group.Name);
                    // A group listed as both allowed and denied lands in both sets. HasPermission
                    // checks AllowedGroups first, so allow wins.
                    if (group.Allowed)
                    {
                        Permissions[permissionId].AllowedGroups.Add(groupHash);
                    }
                    else
                    {
                        Permissions[permissionId].DisallowedGroups.Add(groupHash);
                    }
                }
            }

            if (definition.IsDefault)
            {
                // If several loaded definitions are marked default, Default returns the one
                // initialized last.
                Default = this;
            }
        }

        /// <summary>
        /// Checks in a fixed order: an unknown permission is allowed, then an allowed group grants,
        /// then a denied group refuses, and otherwise DefaultValue decides. For example,
        /// DefaultValue false with the relation only in AllowedGroups gives true.
        /// </summary>
        public bool HasPermission(int permissionId, MyStringHash relation)
        {
            if (!Permissions.ContainsKey(permissionId))
            {
                return true;
            }

            PermissionSet permissionSet = Permissions[permissionId];
            if (permissionSet.AllowedGroups.Contains(relation))
            {
                return true;
            }

            if (permissionSet.DisallowedGroups.Contains(relation))
            {
                return false;
            }

            return permissionSet.DefaultValue;
        }

    }
}
