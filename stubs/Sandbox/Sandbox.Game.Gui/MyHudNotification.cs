// Stand-in for the engine's Sandbox.Game.Gui: HUD notifications, kept in a list while shown; nothing is drawn.
using System.Collections.Generic;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.Gui
{
    public enum MyNotificationLevel
    {
        Normal,
        Important,
        Control,
        CONTROL = Control,
        Automated,
        Debug,
    }

    public class MyHudNotification
    {
        private MyStringId m_textId;
        private string m_text;
        private object[] m_textFormatArguments = new object[0];

        /// <summary>
        /// Nothing counts this lifespan down in this stub, so a notification stays in Shown until
        /// it is removed, unlike the engine's HUD, which drops a notification once its lifespan
        /// runs out.
        /// </summary>
        public int m_lifespanMs;
        public MyStringHash? Font;
        public Vector4? BaseColor;
        public MyGuiDrawAlignEnum Alignment;
        public int Priority;
        public MyNotificationLevel Level;

        public MyHudNotification(MyStringId text = default, int duration = 2500, MyStringHash? font = null, Vector4? baseColor = null, MyGuiDrawAlignEnum alignment = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, int priority = 0, MyNotificationLevel level = MyNotificationLevel.Normal)
        {
            m_textId = text;
            m_lifespanMs = duration;
            Font = font;
            BaseColor = baseColor;
            Alignment = alignment;
            Priority = priority;
            Level = level;
        }

        protected MyHudNotification(string text, int disappearTimeMs, MyStringHash? font, Vector4? baseColor, MyGuiDrawAlignEnum alignment, int priority, MyNotificationLevel level)
            : this(MyStringId.NullOrEmpty, disappearTimeMs, font, baseColor, alignment, priority, level)
        {
            m_text = text;
        }

        public MyStringId Text
        {
            get => m_textId;
            set
            {
                m_textId = value;
                m_text = null;
            }
        }

        public void SetText(string text) => m_text = text;

        public void SetTextFormatArguments(params object[] arguments) => m_textFormatArguments = arguments;

        public string GetText()
        {
            var format = m_text ?? VRage.MyTexts.GetString(m_textId);
            return m_textFormatArguments.Length == 0 ? format : string.Format(format, m_textFormatArguments);
        }
    }

    public class MyHudNotificationDebug : MyHudNotification
    {
        public MyHudNotificationDebug(string text, int disappearTimeMs = 2500, MyStringHash? font = null, Vector4? baseColor = null, MyGuiDrawAlignEnum alignment = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, int priority = 0, MyNotificationLevel level = MyNotificationLevel.Debug)
            : base(text, disappearTimeMs, font, baseColor, alignment, priority, level)
        {
        }

        public MyHudNotificationDebug(string text, MyNotificationLevel depthLevel)
            : this(text, 2500, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 0, depthLevel)
        {
        }
    }

    public class MyHudNotifications
    {
        private readonly List<MyHudNotification> m_shown = new List<MyHudNotification>();

        public IReadOnlyList<MyHudNotification> Shown => m_shown;

        public void Add(MyHudNotification notification)
        {
            if (notification != null && !m_shown.Contains(notification))
                m_shown.Add(notification);
        }

        public void Remove(MyHudNotification notification) => m_shown.Remove(notification);

        public void Draw() { }
    }
}
