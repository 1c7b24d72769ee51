/*
 * Provides colour editing data sources for context menus that expose a colour as three float
 * channels. The abstract base stores the colour as a Vector3 in 0..1 units, scales it to a hue in
 * degrees and two percentages for the controls, and raises OnColorChanged on every write. The
 * character variant seeds itself from the controlled entity's colour mask and pushes every edit
 * straight to that mask while raising a static notification. On Close it commits the colour
 * through the entity's ChangeModelColor.
 */
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Players;
using VRage.Game.Entity;
using VRageMath;

using VRage;
using VRage.Session;

namespace Medieval.GUI.ContextMenu.DataSources
{
    using Medieval.GameSystems;
    using VRage.Game;
    using VRage.Utils;

    public abstract class MyColorDataSource : IMyArrayDataSource<float>, IMyContextMenuDataSource
    {
        public delegate void ColorChangedDelegate(MyColorDataSource dataSource, Color oldColor, Color newColor);

        public event ColorChangedDelegate OnColorChanged;

        protected Vector3 m_color;

        public int Length
        {
            get;
            private set;
        }

        protected MyColorDataSource()
            : this(Vector3.Zero)
        {
        }

        protected MyColorDataSource(Vector3 color)
        {
            m_color = color;

            Length = 3;
        }

        public virtual float GetData(int index)
        {
            switch (index)
            {
                case 0:
                    // Index 0 maps to 0..360 and indices 1 and 2 to 0..100, e.g. a stored Y of
                    // 0.25 reads as 25; other indices read as 0.
                    return m_color.X * 360;
                case 1:
                    return m_color.Y * 100;
                case 2:
                    return m_color.Z * 100;
                default:
                    return 0;
            }
        }

        /// <param name="value"> between 0 and 360 for X (hue), between 0 and 100 for Y and Z (saturation, value) </param>
        public virtual void SetData(int index, float value)
        {
            Vector3 oldHsvMask = m_color;

            // Inverse of GetData, e.g. SetData(0, 180) stores X = 0.5. For any other index nothing
            // is stored, but the event below still fires with old and new equal.
            switch (index)
            {
                case 0:
                    m_color.X = value / 360f;
                    break;
                case 1:
                    m_color.Y = value / 100f;
                    break;
                case 2:
                    m_color.Z = value / 100f;
                    break;
            }
            // Both colours are the stored vectors converted to Color, whatever units the channels
            // use.
            OnColorChanged?.Invoke(this, (Color)oldHsvMask, (Color)m_color);
        }

        public virtual void Close()
        {
        }
    }

    public class MyCharacterColorDataSource : MyColorDataSource
    {
        public delegate void CharacterColorChangedDelegate(MyEntity character, Vector3 colorMaskHSV);

        private MyIdentity m_user;

        /// <summary>
        /// Mask read at construction, which ResetColor goes back to.
        /// </summary>
        private readonly Vector3 m_originalColor;

        /// <summary>
        /// Initialised with an empty delegate, so raising it needs no subscribers.
        /// </summary>
        public static event CharacterColorChangedDelegate OnCharacterColorChanged = delegate { };

        /// <summary>
        /// Requires the identity to control an entity with a model component; its current mask
        /// seeds both the edited and the original colour.
        /// </summary>
        public MyCharacterColorDataSource(MyIdentity user)
            :   base(user.ControlledEntity.ModelComp.ColorMask)
        {
            m_user = user;
            m_originalColor = m_user.ControlledEntity.ModelComp.ColorMask;
        }

        public override void SetData(int index, float value)
        {
            base.SetData(index, value);
            // Each edit is applied to the character's mask at once, so the change is visible while
            // the menu is open.
            ChangeColor(m_color);
        }

        public override void Close()
        {
            // Commits the final colour through the entity, not only through the model component's
            // mask.
            m_user.ControlledEntity.ChangeModelColor(m_color);
        }

        public void ResetColor()
        {
            // Restores the stored colour and the mask to the original colour.
            m_color = m_originalColor;
            ChangeColor(m_originalColor);
        }

        private void ChangeColor(Vector3 color)
        {
            m_user.ControlledEntity.ModelComp.SetColorMask(color);
            // The entity is passed only if it has a model component, otherwise null; the mask was
            // already set on that component above.
            OnCharacterColorChanged?.Invoke(m_user.ControlledEntity.ModelComp != null ? m_user.ControlledEntity : null, color);
        }
    }
}
