/*
 * Caches string hashes for input action names once, so input code can compare precomputed hashes
 * without hashing the names again. These include the actions that open screens and the character's
 * use and control-switching actions. The hash comes from the string argument, not from the field
 * name, so SpawnItemScreen holds the hash of "SpawnItemMenu", QuestLogScreen that of "QuestLog"
 * and Use that of "CharacterUse". Renaming a field keeps its hash, while changing a string changes
 * which action it matches.
 */
using VRage.Utils;

namespace Medieval.Constants
{
    public static class MyInputActionConstants
    {
        public static readonly MyStringHash HelpScreen = MyStringHash.GetOrCompute("HelpScreen");
        public static readonly MyStringHash MapScreen = MyStringHash.GetOrCompute("MapScreen");
        public static readonly MyStringHash SpawnItemScreen = MyStringHash.GetOrCompute("SpawnItemMenu");
        public static readonly MyStringHash PlayersScreen = MyStringHash.GetOrCompute("PlayersScreen");
        public static readonly MyStringHash FactionsScreen = MyStringHash.GetOrCompute("FactionsScreen");
        public static readonly MyStringHash QuestLogScreen = MyStringHash.GetOrCompute("QuestLog");
        public static readonly MyStringHash SearchScreen = MyStringHash.GetOrCompute("SearchScreen");
        public static readonly MyStringHash ResearchScreen = MyStringHash.GetOrCompute("ResearchScreen");
        public static readonly MyStringHash InventoryScreen = MyStringHash.GetOrCompute("InventoryScreen");
        public static readonly MyStringHash StructuralIntegrity = MyStringHash.GetOrCompute("StructuralIntergrityView");
        public static readonly MyStringHash Use = MyStringHash.GetOrCompute("CharacterUse");
        public static readonly MyStringHash NextControl = MyStringHash.GetOrCompute("NextControl");
        public static readonly MyStringHash PreviousControl = MyStringHash.GetOrCompute("PreviousControl");
    }
}
