// Stand-in for the engine's Sandbox.Game.Gui: the HUD's state (notifications, block info, crosshair sources, location markers, selected object, minimal HUD, voice chat indicator), kept as set; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Entity;
using VRage.GUI.Crosshair;
using VRageMath;

namespace Sandbox.Game.Gui
{
    public class MyHudVoiceChat
    {
        public bool Visible { get; private set; }

        public void Show() => Visible = true;

        public void Hide() => Visible = false;
    }

    public class MyHudBlockInfo
    {
        public struct ComponentInfo
        {
            public MyDefinitionId DefinitionId;
            public string ComponentName;
            public string[] Icons;
            public int TotalCount;
            public int MountedCount;
            public int AvailableAmount;
        }

        public readonly List<ComponentInfo> Components = new List<ComponentInfo>();
        public bool Visible;
        public MyEntity TargetGrid;
        public BlockId TargetBlock;
        public string BlockName;
        public string[] BlockIcons;
        public float BlockIntegrity;
        public float CriticalIntegrity;
        public int CriticalComponentIndex = -1;
        public int MissingComponentIndex = -1;
    }

    public class MyHudCrosshair
    {
        private readonly List<IMyCrosshairStateInfo> m_sources = new List<IMyCrosshairStateInfo>();

        public IReadOnlyList<IMyCrosshairStateInfo> Sources => m_sources;
        public bool ShowsDefault { get; private set; } = true;

        public void AddForUpdate(IMyCrosshairStateInfo info, bool hideDefault = true)
        {
            if (info != null && !m_sources.Contains(info))
                m_sources.Add(info);
            if (hideDefault)
                ShowsDefault = false;
        }

        public void RemoveFromOverlayUpdate(IMyCrosshairStateInfo info)
        {
            m_sources.Remove(info);
            if (m_sources.Count == 0)
                ShowsDefault = true;
        }

        public void ResetToDefault()
        {
            m_sources.Clear();
            ShowsDefault = true;
        }
    }

    [Flags]
    public enum MyHudIndicatorFlagsEnum
    {
        NONE = 0,
        SHOW_TEXT = 1,
        SHOW_DISTANCE = 2,
        SHOW_ICON = 4,
    }

    public class MyHudEntityParams
    {
        public MyHudIndicatorFlagsEnum FlagsEnum;
        public StringBuilder Text;
        public float MaxDistance;
        public bool MustBeDirectlyVisible;
        public Func<bool> ShouldDraw;
        public long IdentityId;
    }

    public class MyHudLocationMarkers
    {
        private readonly Dictionary<MyEntity, MyHudEntityParams> m_markers = new Dictionary<MyEntity, MyHudEntityParams>();

        public bool Visible = true;

        public IReadOnlyDictionary<MyEntity, MyHudEntityParams> Markers => m_markers;

        public void RegisterMarker(MyEntity entity, MyHudEntityParams hudParams)
        {
            if (entity != null)
                m_markers[entity] = hudParams;
        }

        public void UnregisterMarker(MyEntity entity)
        {
            if (entity != null)
                m_markers.Remove(entity);
        }

        public void Clear() => m_markers.Clear();
    }

    public class MyHudSelectedObject
    {
        public bool Visible;
        public MyEntity Entity;
    }

    public static class MyHudConstants
    {
        public static readonly Color MARKER_COLOR_WHITE = Color.White;
    }

    public static class MyHud
    {
        public static readonly MyHudNotifications Notifications = new MyHudNotifications();
        public static readonly MyHudVoiceChat VoiceChat = new MyHudVoiceChat();
        public static readonly MyHudBlockInfo BlockInfo = new MyHudBlockInfo();
        public static readonly MyHudCrosshair Crosshair = new MyHudCrosshair();
        public static readonly MyHudLocationMarkers LocationMarkers = new MyHudLocationMarkers();
        public static readonly MyHudSelectedObject SelectedObjectHighlight = new MyHudSelectedObject();
        public static bool MinimalHud;
        public static bool RotatingWheelVisible;
        public static bool IsBuildMode;

        public static void ReloadTexts() { }
    }
}
