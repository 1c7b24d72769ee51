/*
 * Shows one blueprint as a clickable tile: a thumbnail, a title with a tooltip, and three small
 * icon buttons for the author, the grid version and the modded tag. The constructor builds the
 * child controls, subscribes to the controller's OnUpdated event and to hover changes, then calls
 * UpdateElements once. After that, every controller update calls UpdateElements again to refresh
 * the texts, icons and tooltips. OnSizeChanged is the only place that positions the children, so
 * their layout depends on the size the parent assigns. ClearEvents removes the OnUpdated handler
 * so the controller stops calling back into this control.
 */
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using System;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.GameServices;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Blueprints
{
    public class MyBlueprintControl : MyGuiControlParent
    {
        /// <summary>
        /// Skin texture for the tile when the mouse is not over it; it stays null if there is no
        /// skin or the skin lacks the entry.
        /// </summary>
        private MyGuiCompositeTexture m_normalBackground;

        /// <summary>
        /// Texture swapped in on hover by HandleMouseOverChanged.
        /// </summary>
        private MyGuiCompositeTexture m_highlightBackground;

        private MyGuiControlImage m_thumbnail;

        private MyGuiControlLabel m_titleLabel;

        private MyGuiControlImageButton m_authorButton;

        private MyGuiControlImageButton m_gridVersionButton;

        private MyGuiControlImageButton m_blueprintModdedButton;

        public MyBlueprintDetailController Blueprint
        {
            get;
            private set;
        }

        public MyBlueprintControl(MyBlueprintDetailController blueprint)
        {

            if (MyGuiSkinManager.Skin != null)
            {
                // The normal texture becomes the starting background only when the skin provides
                // it; otherwise the base default is kept.
                if (MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("DecoratedPanel_Button_Normal"),
                    out m_normalBackground))
                {
                    BackgroundTexture = m_normalBackground;
                }

                MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("DecoratedPanel_Button_Active"),
                    out m_highlightBackground);
            }

            MouseOverSound = GuiSounds.MouseOver;

            Blueprint = blueprint;
            // A null controller is allowed; UpdateElements then shows a default thumbnail and the
            // unknown-blueprint title.
            if (Blueprint != null)
            {
                Blueprint.OnUpdated += OnBlueprintUpdated;
            }

            m_thumbnail = new MyGuiControlImage
            {
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP
            };

            Controls.Add(m_thumbnail);

            m_titleLabel = new MyGuiControlLabel();
            m_titleLabel.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_BoldLabel"));
            m_titleLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            m_titleLabel.AutoEllipsis = true;
            m_titleLabel.ScissorContent = true;

            Controls.Add(m_titleLabel);

            // A 40x40 pixel size divided by the optimal GUI size, giving the normalized units used
            // for all three buttons.
            Vector2 buttonSize = new Vector2(40f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            m_authorButton = new MyGuiControlImageButton();
            m_authorButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
            m_authorButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
            m_authorButton.Size = buttonSize;
            // None of the buttons take focus or play their own hover sound, so the tile's hover
            // sound is the only one heard.
            m_authorButton.CanHaveFocus = false;
            m_authorButton.MouseOverSound = null;
            m_authorButton.ButtonClicked += HandleAuthorButtonClicked;
            Controls.Add(m_authorButton);

            m_gridVersionButton = new MyGuiControlImageButton();
            m_gridVersionButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
            m_gridVersionButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            m_gridVersionButton.Size = buttonSize;
            m_gridVersionButton.CanHaveFocus = false;
            m_gridVersionButton.MouseOverSound = null;
            // The version and modded buttons only show an icon and tooltip; they never highlight
            // and get no click handler.
            m_gridVersionButton.HighlightType = MyGuiControlHighlightType.NEVER;
            Controls.Add(m_gridVersionButton);

            m_blueprintModdedButton = new MyGuiControlImageButton();
            m_blueprintModdedButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
            m_blueprintModdedButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_blueprintModdedButton.Size = buttonSize;
            m_blueprintModdedButton.CanHaveFocus = false;
            m_blueprintModdedButton.MouseOverSound = null;
            m_blueprintModdedButton.HighlightType = MyGuiControlHighlightType.NEVER;
            Controls.Add(m_blueprintModdedButton);

            OnMouseOverChanged += HandleMouseOverChanged;

            // Fills the children right away so the tile has content even before the controller
            // raises OnUpdated.
            UpdateElements();
        }

        /// <summary>
        /// Opens the author's workshop page only when an author id is present and differs from
        /// MyMedievalGame.AppId; for that id, or with no author, a click does nothing.
        /// </summary>
        private void HandleAuthorButtonClicked(MyGuiControlImageButton obj)
        {
            if (Blueprint != null)
            {
                if (Blueprint.AuthorId.HasValue)
                {
                    if (Blueprint.AuthorId.Value != MyMedievalGame.AppId)
                    {
                        MyGuiSandbox.OpenUrl($"https://steamcommunity.com/profiles/{Blueprint.AuthorId.Value}/myworkshopfiles/?appid=YOUR_STEAM_APP_ID", UrlOpenMode.SteamOrExternalWithConfirm);
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the background between the highlight and normal textures on hover, but leaves it
        /// alone while Alpha is below 1, so a partly transparent tile keeps its current texture.
        /// </summary>
        private void HandleMouseOverChanged(MyGuiControlBase control, Boolean isOver)
        {
            if (Alpha < 1f)
            {
                return;
            }

            BackgroundTexture = isOver
                ? m_highlightBackground
                : m_normalBackground;
        }

        /// <summary>
        /// Detaches from the controller's OnUpdated so later updates no longer reach this control.
        /// </summary>
        protected override void ClearEvents()
        {
            base.ClearEvents();

            if (Blueprint != null)
            {
                Blueprint.OnUpdated -= OnBlueprintUpdated;
            }
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();

            // The thumbnail height is width / 1.7778 * 1.3333334, which is about 0.75 of the
            // width; for Size.X = 0.2 it is 0.15. The skin's minimum border size is then
            // subtracted from both dimensions.
            m_thumbnail.Size = new Vector2(Size.X, (Size.X / 1.7778f) * 1.3333334f) - BackgroundTexture.MinSizeGui;
            // Places the thumbnail at the top of the tile, pushed down by half the border's
            // minimum height.
            m_thumbnail.Position = new Vector2(-0.5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, -0.5f * Size.Y + 0.5f * BackgroundTexture.MinSizeGui.Y);

            // The title starts 0.005 units below the bottom of the thumbnail and takes a quarter
            // of the tile's height.
            m_titleLabel.Position = m_thumbnail.Position + new Vector2(0, m_thumbnail.Size.Y + 0.005f);
            m_titleLabel.Size = new Vector2(Size.X - 4f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, Size.Y / 4f);
            m_titleLabel.Wordwrap(Size.X - 4f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);

            // The three buttons sit in a row at 28% of the height below the centre: author on the
            // left, version in the middle and modded on the right, each 5 pixels outside half the
            // middle button's width.
            m_authorButton.Position = new Vector2(-0.5f * m_gridVersionButton.Size.X - 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0.28f * Size.Y);
            m_gridVersionButton.Position = new Vector2(0f, 0.28f * Size.Y);
            m_blueprintModdedButton.Position = new Vector2(0.5f * m_gridVersionButton.Size.X + 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0.28f * Size.Y);
        }

        /// <summary>
        /// Rebuilds every piece of displayed content from the controller, falling back to defaults
        /// when it is null; layout is left to OnSizeChanged.
        /// </summary>
        private void UpdateElements()
        {
            // Without a controller or thumbnail, the quest-book placeholder image is used.
            m_thumbnail.SetTexture(Blueprint?.Thumbnail ?? @"Textures/GUI/Book/QuestBook_Quest_Thumbnail.png");
            m_titleLabel.Text = Blueprint?.Title ?? MyTexts.GetString(MyMedievalTexts.BlueprintControl_UnknownBlueprint);
            m_titleLabel.Wordwrap(Size.X - 4f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);

            m_titleLabel.Size = new Vector2(Size.X - 4f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, Size.Y / 4f);

            // One tooltip instance is shared by both the thumbnail and the title.
            var toolTip = CreateTooltip();
            m_thumbnail.SetToolTip(toolTip);
            m_titleLabel.SetToolTip(toolTip);

            if (Blueprint != null)
            {
                if (Blueprint.AuthorId.HasValue)
                {
                    // An author id equal to MyMedievalGame.AppId is shown with the local icon and
                    // a fixed studio tooltip.
                    if (Blueprint.AuthorId.Value == MyMedievalGame.AppId)
                    {
                        m_authorButton.SetToolTip("Northwind Studios");
                        m_authorButton.SetIcon(MyMedievalTexts.BlueprintControl_Local);
                    }
                    else
                    {
                        string authorName = MyGameService.GetPersonaName(Blueprint.AuthorId.Value);
                        m_authorButton.SetToolTip(authorName);

                        // For other authors, the icon tells workshop items apart from local files,
                        // while the tooltip always shows the persona name.
                        if (Blueprint?.WorkshopItem == null)
                        {
                            m_authorButton.SetIcon(MyMedievalTexts.BlueprintControl_Local);
                        }
                        else
                        {
                            m_authorButton.SetIcon(MyMedievalTexts.BlueprintControl_Workshop);
                        }
                    }
                }
                else
                {
                    m_authorButton.SetToolTip(MyMedievalTexts.BlueprintControl_LocalBlueprint);
                    m_authorButton.SetIcon(MyMedievalTexts.BlueprintControl_Local);
                }
            }
            else
            {
                m_authorButton.SetToolTip(MyMedievalTexts.BlueprintControl_LocalBlueprint);
                m_authorButton.SetIcon(MyMedievalTexts.BlueprintControl_Local);
            }

            // With no controller, the version and modded buttons keep whatever icons they already
            // had.
            if (Blueprint == null)
            {
                return;
            }

            // Only Major and Minor are compared, so differences in build or revision are ignored.
            var blueprintVersion = new Version(Blueprint.Version.Major, Blueprint.Version.Minor);
            var meVersion = new Version(MyMedievalGame.ME_VERSION.Major, MyMedievalGame.ME_VERSION.Minor);

            // Example with game 1.3: blueprint 1.3 or 2.0 is up to date. Blueprint 0.3 has the
            // same minor, so it needs an update. Blueprint 1.2 falls through to out of date.
            if (blueprintVersion >= meVersion)
            {
                m_gridVersionButton.SetIcon(MyStringId.GetOrCompute("Blueprint_Version_UpToDate"));
                m_gridVersionButton.SetToolTip(MyMedievalTexts.Blueprint_Version_UpToDate);
            }
            else if (meVersion.Minor == blueprintVersion.Minor)
            {
                m_gridVersionButton.SetIcon(MyStringId.GetOrCompute("Blueprint_Version_NeedsUpdate"));
                m_gridVersionButton.SetToolTip(MyMedievalTexts.Blueprint_Version_NeedsUpdate);
            }
            else
            {
                m_gridVersionButton.SetIcon(MyStringId.GetOrCompute("Blueprint_Version_OutOfDate"));
                m_gridVersionButton.SetToolTip(MyMedievalTexts.Blueprint_Version_OutOfDate);
            }

            // Copying the tags into a set makes the lookups below fast and ignores duplicates.
            var tags = new HashSet<string>(Blueprint.Tags);

            // The Modded tag wins over Vanilla when both are present; with neither tag, the
            // unknown icon is shown.
            if (tags.Contains("Modded"))
            {
                m_blueprintModdedButton.SetIcon(MyStringId.GetOrCompute("Blueprint_Tag_Modded"));
                m_blueprintModdedButton.SetToolTip(MyMedievalTexts.Blueprint_Tag_Modded);
            }
            else if (tags.Contains("Vanilla"))
            {
                m_blueprintModdedButton.SetIcon(MyStringId.GetOrCompute("Blueprint_Tag_Vanilla"));
                m_blueprintModdedButton.SetToolTip(MyMedievalTexts.Blueprint_Tag_Vanilla);
            }
            else
            {
                m_blueprintModdedButton.SetIcon(MyStringId.GetOrCompute("Blueprint_Tag_Unknown"));
                m_blueprintModdedButton.SetToolTip(MyMedievalTexts.Blueprint_Tag_Unknown);
            }
        }

        /// <summary>
        /// Builds the tooltip with the title and, if it is not empty, the description.
        /// </summary>
        private MyTooltip CreateTooltip()
        {
            var toolTip = new MyTooltip();
            // Recalculation is turned off while lines are added, then turned back on with a single
            // explicit RecalculateSize, so the size is computed once.
            toolTip.RecalculateOnChange = false;
            toolTip.AddTitle(Blueprint?.Title ?? MyTexts.GetString(MyMedievalTexts.BlueprintControl_UnknownBlueprint));
            if (!string.IsNullOrEmpty(Blueprint?.Description))
            {
                toolTip.AddLine(Blueprint.Description);
            }
            toolTip.RecalculateOnChange = true;
            toolTip.RecalculateSize();
            return toolTip;
        }

        /// <summary>
        /// The request result is not used; any update simply refreshes all the elements.
        /// </summary>
        private void OnBlueprintUpdated(MyBlueprintDetailController blueprint, BlueprintRequestResult result)
        {
            UpdateElements();
        }
    }
}
