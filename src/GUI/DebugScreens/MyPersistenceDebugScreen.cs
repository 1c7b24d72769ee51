/*
 * Debug panel for infinite-world persistence. Its checkboxes and sliders are bound through getter
 * and setter lambdas to static debug flags on MyInfiniteWorldPersistence and MyPersistenceViewers.
 * These controls work even with no session. The session's persistence component is looked up only
 * to set the LOD slider's upper bound and to decide whether the refresh button appears.
 */
using Sandbox.Game.Entities;
using Sandbox.Game.Gui;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using Medieval.GameSystems;
using VRage.Game;
using VRage.Game.Models;
using VRage.Components.Physics;
using VRage.Game.Entity;
using Medieval.World.Persistence;

namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Persistence")]
    class MyPersistenceDebugScreen : MyGuiScreenDebugBase
    {
        public MyPersistenceDebugScreen()
            : base()
        {
            RecreateControls(true);
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            m_currentPosition = -m_size.Value / 2 + new Vector2(0.02f, 0.13f);

            MyInfiniteWorldPersistence persistence = null;
            if(MySession.Static != null)
            {
                // The component is fetched once, when the controls are built; the refresh button's
                // lambda keeps this instance.
                persistence = MySession.Static.Components.Get< MyInfiniteWorldPersistence>();
            }

            AddCheckBox("Draw Views", () => MyInfiniteWorldPersistence.DebugDrawViews, x => MyInfiniteWorldPersistence.DebugDrawViews = x);
            AddCheckBox("Color Chunk Lods", () => MyInfiniteWorldPersistence.DebugDrawColorLods, x => MyInfiniteWorldPersistence.DebugDrawColorLods = x);
            AddCheckBox("Draw Loaded Chunks", () => MyInfiniteWorldPersistence.DebugDrawLoadedChunks, x => MyInfiniteWorldPersistence.DebugDrawLoadedChunks = x);
            AddCheckBox("Draw Data Chunks", () => MyInfiniteWorldPersistence.DebugDrawDataChunks, x => MyInfiniteWorldPersistence.DebugDrawDataChunks = x);
            AddCheckBox("Draw Entities", () => MyInfiniteWorldPersistence.DebugDrawChunkObjects, x => MyInfiniteWorldPersistence.DebugDrawChunkObjects = x);

            // With no session or component the LOD slider's upper bound is 0, so it spans only -1
            // to 0.
            int maxLod = (persistence != null) ? persistence.Settings.MaxLod : 0;
            AddLabel("Lod:", Color.White, 1f);
            // The float value is cast to int, which truncates toward zero: 2.7 becomes 2 and -0.5
            // becomes 0.
            AddSlider("", -1f, (float)maxLod, () => MyInfiniteWorldPersistence.DebugDrawChunkLod, x => MyInfiniteWorldPersistence.DebugDrawChunkLod = (int)x);

            AddCheckBox("Update Camera Views", () => MyPersistenceViewers.UpdateCameraViews, x => MyPersistenceViewers.UpdateCameraViews = x);
            AddCheckBox("Update Character Views", () => MyPersistenceViewers.UpdateCharacterViews, x => MyPersistenceViewers.UpdateCharacterViews = x);

            AddLabel("Simulate load slowdown (ms):", Color.White, 1f);
            // Whole milliseconds from 0 to 1000; fractions are dropped by the int cast.
            AddSlider("", 0f, 1000f, () => MyInfiniteWorldPersistence.SimulateSlowLoading, x => MyInfiniteWorldPersistence.SimulateSlowLoading = (int)x);

            // The button is omitted when no persistence component exists, so its lambda never sees
            // a null component.
            if (persistence != null)
            {
                AddButton("Refresh All Entities", (button) =>
                {
                    persistence.Database.RefreshAll();
                });
            }
        }
    }
}
