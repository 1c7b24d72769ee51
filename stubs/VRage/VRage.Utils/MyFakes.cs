// Stand-in for the engine's VRage.Utils: MyFakes, the engine's feature switches, kept as set.
namespace VRage.Utils
{
    public static class MyFakes
    {
        public static float PHYSICS_HIGH_FRICTION = 0.8f;
        public static bool DEBUG_DRAW_FOUND_PATH;
        public static bool DEVELOPMENT_PRESET;
        public static bool ENABLE_ADMIN_SPECTATOR_BUILDING;
        public static bool ENABLE_ASTEROID_FIELDS;
        public static bool ENABLE_BLOCK_PLACEMENT_ON_VOXEL;
        public static bool ENABLE_BLOCK_PLACING_IN_OCCUPIED_AREA;
        public static bool ENABLE_BLOCK_PLACING_ON_INTERSECTED_POSITION;
        public static bool ENABLE_BLOCK_STAGES;
        public static bool ENABLE_COMPOUND_BLOCKS;
        public static bool ENABLE_DEBUG_DRAW_TEXTURE_NAMES;
        public static bool ENABLE_DYNAMIC_SMALL_GRID_MERGING;
        public static bool ENABLE_EDGES;
        public static bool ENABLE_FRACTURE_COMPONENT;
        public static bool ENABLE_GENERATED_BLOCKS;
        public static bool ENABLE_INVENTORY_SIGHT_CHECK;
        public static bool ENABLE_LARGE_OFFSET;
        public static bool ENABLE_LARGE_STATIC_GROUP_COPY_FIRST;
        public static bool ENABLE_MP_DATA_HASHES;
        public static bool ENABLE_MULTIBLOCKS;
        public static bool ENABLE_MULTIBLOCK_PART_IDS;
        public static bool ENABLE_NON_PUBLIC_BLOCKS;
        public static bool ENABLE_NON_PUBLIC_GUI_ELEMENTS;
        public static bool ENABLE_NOTIFICATION_BLOCK_NOT_AVAILABLE;
        public static bool ENABLE_PHYSICS_HIGH_FRICTION;
        public static bool ENABLE_RAGDOLL_DEFAULT_PROPERTIES;
        public static bool ENABLE_ROTATION_HINTS;
        public static bool ENABLE_SMALL_GRIDS_IN_SURVIVAL_TOOLBAR_CONFIG;
        public static bool ENABLE_SMALL_GRID_BLOCK_COMPONENT_INFO;
        public static bool ENABLE_SMALL_GRID_BLOCK_INFO;
        public static bool ENABLE_STATIC_SMALL_GRID_ON_LARGE;
        public static bool ENABLE_TEST_BLOCK_CONNECTIVITY_CHECK;
        public static bool ENABLE_TRASH_REMOVAL;
        public static bool ENABLE_USE_OBJECT_HIGHLIGHT;
        public static bool ENABLE_VOXEL_MAP_AABB_CORNER_TEST;
        public static bool LAZY_LOAD_DESTRUCTION;
        public static bool LOG_RENDER_LOADED_FILES;
        public static bool MANUAL_CULL_OBJECTS;
        public static bool SHOW_CURRENT_VOXEL_MAP_AABB_IN_VOXEL_HAND;
        public static bool SHOW_FORBIDDEN_ENITIES_VOXEL_HAND;
        public static bool SUGGEST_MERGE_INSTANCING;
        public static bool TEST_MODELS;
    }
}
