/*
 * Renders one tile of a crafting queue, either as a finished item held in an inventory or as a
 * recipe that is waiting or being crafted. The constructor chosen sets the mode: it fills only
 * that mode's fields, adds that mode's child controls and hooks that mode's click handler.
 * CreateControls builds every child from the current Size, and OnSizeChanged lays them out again
 * as a top icon area and a bottom strip. Draw recomputes progress and the glow on each frame from
 * session game time. Clicks become TakeItemClicked or QueueItemCancelled events for the owning
 * screen to handle.
 */
using System;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using Medieval.Definitions.Crafting;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Crafting
{
    public class MyCraftingQueueItem : MyGuiControlParent
    {
        MyInventoryBase m_inventory;
        /// <summary>
        /// Only the inventory-item constructor sets this, so a null value marks recipe mode, and
        /// Draw checks for that.
        /// </summary>
        MyInventoryItem m_item;
        MyCraftingRecipeDefinition m_recipe;
        bool m_isWorking;
        /// <summary>
        /// The remaining time is used as given while the entry is not working. The completion time
        /// is an absolute game time, so a working entry counts down live.
        /// </summary>
        TimeSpan? m_remainingTime;
        TimeSpan? m_completionTime;
        /// <summary>
        /// Divides the recipe's crafting time when progress is computed, and stays 1 unless the
        /// recipe constructor supplies another value.
        /// </summary>
        float m_craftingMultiplier = 1;

        MyGuiControlImage m_outerGlow;
        MyGuiControlImage m_icons;
        MyGuiControlLabel m_waitLabel;
        MyGuiControlLabel m_countLabel;
        MyGuiControlProgressBar m_progressBar;
        MyGuiControlProgressBar m_iconProgressBar;
        MyGuiControlImageButton m_takeButton;

        public delegate void TakeItemClicked(MyCraftingQueueItem queueItem, MyInventoryBase inventory, MyInventoryItem item);
        public delegate void QueueItemCancelled(MyCraftingQueueItem control);
        public event TakeItemClicked OnTakeItemClicked;
        public event QueueItemCancelled OnQueueItemCancelled;

        /// <summary>
        /// Finished-item mode adds the glow, the icon, the count label and the TAKE button. The
        /// take request comes from a primary click anywhere on the tile, because the button itself
        /// gets no click handler here.
        /// </summary>
        public MyCraftingQueueItem(MyInventoryBase inventory, MyInventoryItem item)
        {
            m_inventory = inventory;
            m_item = item;

            CreateControls();

            Controls.Add(m_outerGlow);
            Controls.Add(m_icons);
            Controls.Add(m_countLabel);
            Controls.Add(m_takeButton);

            OnMouseOverChanged += HandleMouseOverChanged;
            OnMouseClicked += HandleCompletedItemClicked;
        }

        /// <summary>
        /// Recipe mode adds the progress bars and the wait label instead of the count label and the
        /// button.
        /// </summary>
        public MyCraftingQueueItem(MyCraftingRecipeDefinition recipe, bool isWorking, TimeSpan? remainingTime, float craftingMultiplier)
        {
            m_recipe = recipe;
            m_isWorking = isWorking;
            m_remainingTime = remainingTime;
            // If remainingTime is null, the lifted nullable addition makes the completion time
            // null too, and Draw then leaves both bars at their current value.
            m_completionTime = MySession.Static.ElapsedGameTime + remainingTime;
            m_craftingMultiplier = craftingMultiplier;

            CreateControls();

            Controls.Add(m_outerGlow);
            Controls.Add(m_iconProgressBar);
            Controls.Add(m_icons);
            Controls.Add(m_progressBar);
            Controls.Add(m_waitLabel);
            OnMouseOverChanged += HandleMouseOverChanged;
            OnMouseClicked += HandleInProgressItemClicked;
            // Any click on the wait label cancels, whereas a click on the tile itself cancels only
            // when it is not primary.
            m_waitLabel.OnMouseClicked += OnWaitLabelClicked;
        }

        void CreateControls()
        {
            MyGuiCompositeTexture buttonTexture = null;
            MyGuiCompositeTexture outerGlowTexture = null;
            // A missing skin or texture leaves the texture null, and the controls are built
            // without it.
            if (MyGuiSkinManager.Skin != null)
            {
                if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("DecoratedPanel_Button_Normal"), out buttonTexture))
                    buttonTexture = null;
                if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("GenericOuterGlow"), out outerGlowTexture))
                    outerGlowTexture = null;
            }

            // The top area is a 3:4 portrait rectangle as wide as the tile, and the bottom strip
            // takes the rest less a 0.002 gap. For example, Size (0.06, 0.1) gives a top of (0.06,
            // 0.08) and a strip of (0.06, 0.018).
            Vector2 topRectSize = new Vector2(Size.X, Size.X * (4f / 3f));
            Vector2 bottomRectSize = new Vector2(Size.X, Size.Y - topRectSize.Y - 0.002f);

            m_outerGlow = new MyGuiControlImage(backgroundTexture: outerGlowTexture);
            m_iconProgressBar = new MyGuiControlProgressBar();
            m_iconProgressBar.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            m_iconProgressBar.Size = topRectSize;
            // Positions are relative to the tile's center, so -0.5 * Size.Y with top alignment
            // puts the area against the top edge.
            m_iconProgressBar.Position = new Vector2(0, -0.5f * Size.Y);
            m_iconProgressBar.ColorMask = new Color(Color.SaddleBrown, 0.8f);
            m_iconProgressBar.SetValue(0);

            m_icons = new MyGuiControlImage();
            m_icons.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            m_icons.Size = topRectSize;
            m_icons.Position = new Vector2(0, -0.5f * Size.Y);
            m_icons.Border = new MyBorderStyle(true, 2, new Color(0, 0, 0, 125));
            // Icons come from the item's definition when there is one, and otherwise from the
            // recipe.
            m_icons.SetTextures(m_item?.GetDefinition()?.Icons ?? m_recipe?.Icons);

            m_progressBar = new MyGuiControlProgressBar(colorMask: new Color(0, 0, 0, 125), backgroundTexture: buttonTexture);
            m_progressBar.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
            m_progressBar.Size = bottomRectSize;
            m_progressBar.Position = new Vector2(0, 0.5f * Size.Y);
            m_progressBar.ColorMask = m_iconProgressBar.ColorMask;
            m_progressBar.SetValue(0);

            m_waitLabel = new MyGuiControlLabel();
            m_waitLabel.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_SmallText"));
            m_waitLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            m_waitLabel.TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.CENTER;
            m_waitLabel.Position = new Vector2(0, 0.5f * Size.Y);
            m_waitLabel.Text = "Waiting";
            m_waitLabel.Size = bottomRectSize;
            m_waitLabel.IsActiveControl = true;

            m_countLabel = new MyGuiControlLabel();
            m_countLabel.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_SmallText_White"));
            m_countLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
            m_countLabel.TextVerticalAlignment = MyGuiControlLabel.MyTextVerticalAlignment.CENTER;
            // Puts the count label at the bottom-left of the icon, shifted 4 right and 5 up in
            // optimal-size pixels converted to GUI units.
            m_countLabel.Position = m_icons.Position
                + new Vector2(-0.5f * m_icons.Size.X, m_icons.Size.Y - 0.5f * m_countLabel.Size.Y)
                + new Vector2(4, -5) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            if (m_item != null)
                m_countLabel.Text = m_item.Amount.ToString();

            m_takeButton = new MyGuiControlImageButton();
            m_takeButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button_Small"));
            m_takeButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
            m_takeButton.Size = bottomRectSize;
            m_takeButton.Position = new Vector2(0, 0.5f * Size.Y);
            m_takeButton.Text = "TAKE";
            m_takeButton.CanHaveFocus = false;
        }

        /// <summary>
        /// Clearing the tile's own events as well drops the owner's take and cancel handlers along
        /// with the base events.
        /// </summary>
        protected override void ClearEvents()
        {
            base.ClearEvents();
            OnTakeItemClicked = null;
            OnQueueItemCancelled = null;
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();

            // The glow is enlarged by its corner pieces, so its border frame sits outside the tile
            // rather than over the icon.
            m_outerGlow.Size = Size
                + m_outerGlow.BackgroundTexture.LeftTop.SizeGui
                + m_outerGlow.BackgroundTexture.RightBottom.SizeGui;

            Vector2 topRectSize = new Vector2(Size.X, Size.X * (4f / 3f));
            Vector2 bottomRectSize = new Vector2(Size.X, Size.Y - topRectSize.Y - 0.002f);
            Vector2 rectCenterPosition = new Vector2(0, 0.5f * Size.Y);

            m_iconProgressBar.Size = topRectSize;
            m_iconProgressBar.Position = new Vector2(0, -0.5f * Size.Y);
            m_icons.Size = topRectSize;
            m_icons.Position = new Vector2(0, -0.5f * Size.Y);

            if (m_isWorking)
                m_waitLabel.Text = "Working";
            else
                m_waitLabel.Text = "Waiting";
            m_waitLabel.Size = bottomRectSize;
            // The label is top-aligned one strip height above the bottom edge, so it covers
            // exactly the bottom strip.
            m_waitLabel.Position = rectCenterPosition - new Vector2(0, m_waitLabel.Size.Y);
            m_countLabel.Position = m_icons.Position
                + new Vector2(-0.5f * m_icons.Size.X, m_icons.Size.Y - 0.5f * m_countLabel.Size.Y)
                + new Vector2(4, -5) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            m_progressBar.Size = bottomRectSize;
            m_progressBar.Position = rectCenterPosition;
            m_takeButton.Size = bottomRectSize;
            m_takeButton.Position = rectCenterPosition;
        }

        public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
        {
            if (m_item == null)
            {
                // Progress is computed only in recipe mode. A waiting entry uses its fixed
                // remaining time, and a working entry uses completion time minus the current game
                // time.
                var remaining = m_remainingTime;
                if (m_isWorking)
                    remaining = m_completionTime - MySession.Static.ElapsedGameTime;
                if (remaining.HasValue)
                {
                    // Remaining time is measured against the crafting time scaled by the
                    // multiplier. For example, a 10 s recipe at multiplier 2 with 2 s left gives 1
                    // - 2/5 = 0.6.
                    float progress = 1 - (float)(remaining.Value.TotalSeconds / (m_recipe.CraftingTime.TotalSeconds / m_craftingMultiplier));
                    m_progressBar.SetValue(progress);
                    m_iconProgressBar.SetValue(progress);
                }
            }

            if (m_isWorking)
            {
                float intensity = 0.5f;
                float offsetMultiplier = 1;
                // Since sin ranges from -1 to 1, pulsation runs from 0 to 1. The glow alpha
                // therefore pulses between 0.6 and 0.9 about every 2.1 s (2π/3).
                float pulsation = intensity * (offsetMultiplier + (float)Math.Sin(MySession.Static.ElapsedGameTime.TotalSeconds * 3));

                m_outerGlow.ColorMask = Color.Yellow;
                m_outerGlow.Alpha = MathHelper.Lerp(0.6f, 0.9f, pulsation);
            }
            else if (m_item != null)
            {
                m_outerGlow.ColorMask = Color.Green;
                m_outerGlow.Alpha = 0.8f;
                // The count is refreshed on every frame, so changes to the item's amount show
                // without rebuilding the tile.
                m_countLabel.Text = m_item.Amount.ToString() + "x";
            }
            else
            {
                // A waiting recipe shows no glow at all.
                m_outerGlow.Alpha = 0;
            }

            base.Draw(transitionAlpha, backgroundTransitionAlpha);
        }

        /// <summary>
        /// Hovering turns the label into a white "Cancel", and leaving restores the black status
        /// word. The label is placed again over the progress bar's strip in both cases.
        /// </summary>
        void HandleMouseOverChanged(MyGuiControlBase control, bool isOver)
        {
            if (m_isWorking)
                m_waitLabel.Text = isOver ? "Cancel" : "Working";
            else
                m_waitLabel.Text = isOver ? "Cancel" : "Waiting";

            m_waitLabel.ColorMask = isOver ? Color.White : Color.Black;
            m_waitLabel.Size = m_progressBar.Size;
            m_waitLabel.Position = m_progressBar.Position - new Vector2(0, m_waitLabel.Size.Y);

            // The icon border is highlighted in step with the hover state.
            SetHighlight(isOver);
        }

        /// <summary>
        /// White marks an active tile, and the translucent black matches the border set in
        /// CreateControls.
        /// </summary>
        public void SetHighlight(bool isActive)
        {
            Color color = isActive ? Color.White : new Color(0, 0, 0, 125);
            m_icons.Border = new MyBorderStyle(true, 2, color);
        }

        /// <summary>
        /// Only a primary click passes the item and its inventory to the owner to be taken.
        /// </summary>
        void HandleCompletedItemClicked(MyGuiControlBase control, bool isPrimary)
        {
            if (!isPrimary)
                return;
            OnTakeItemClicked?.Invoke(this, m_inventory, m_item);
        }

        /// <summary>
        /// A primary click on an in-progress tile does nothing, and any other button raises the
        /// cancel event.
        /// </summary>
        void HandleInProgressItemClicked(MyGuiControlBase control, bool isPrimary)
        {
            if (!isPrimary)
                OnQueueItemCancelled?.Invoke(this);
        }

        void OnWaitLabelClicked(MyGuiControlBase control, bool isPrimary)
        {
            OnQueueItemCancelled?.Invoke(this);
        }
    }
}
