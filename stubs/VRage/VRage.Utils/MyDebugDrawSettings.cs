// Stand-in for the engine's VRage.Utils: MyDebugDrawSettings, the debug-draw switches, kept as set; turning debug draw on or off raises OnDebugDrawChanged.
using System;

namespace VRage.Utils
{
    public static class MyDebugDrawSettings
    {
        private static bool s_enableDebugDraw;

        public static event Action<bool> OnDebugDrawChanged;

        public static bool ENABLE_DEBUG_DRAW
        {
            get => s_enableDebugDraw;
            set
            {
                if (s_enableDebugDraw == value)
                    return;
                s_enableDebugDraw = value;
                OnDebugDrawChanged?.Invoke(value);
            }
        }

        public static bool DEBUG_DRAW_ACTION_TRACKING;
        public static bool DEBUG_DRAW_BLOCK_ORIGINS;
        public static bool DEBUG_DRAW_BOTS;
        public static bool DEBUG_DRAW_DECAY;
        public static float DEBUG_DRAW_MODEL_DUMMIES_DISTANCE;
        public static bool DEBUG_DRAW_MOUNT_POINT_DEFINITION;
        public static bool DEBUG_DRAW_OWNERSHIP_CURRENT_SECTOR;
        public static int DEBUG_DRAW_OWNERSHIP_DRAW_DISTANCE = 1000;
        public static bool DEBUG_DRAW_OWNERSHIP_SECTORS_STATUS;
        public static bool DEBUG_DRAW_REGROWTH_INTERACTABLE_ENTITIES;
        public static bool DEBUG_DRAW_SHOW_DAMAGE;
        public static bool DEBUG_DRAW_STRUCTURAL_INTEGRITY;
        public static bool DEBUG_DRAW_TRASH_REMOVAL;
    }
}
