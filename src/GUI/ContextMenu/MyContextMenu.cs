/*
 * Displays a stack of controller panels as one context menu that grows upward from an optional
 * avatar image, with a title, separators and an animated background. AddController pushes a panel,
 * and PopController or PopControllers pops them. These keep the controller, control and separator
 * lists in step: separators always number one fewer than panels. Draw runs every frame and drives
 * all the animation. It fades the whole menu in, fades new panels in and popped panels out, and
 * eases the background toward the size from CalculateMenuSize, repositioning children as it goes.
 * Close raises OnClosing, empties every list and closes the Context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.GUI;
using Sandbox;
using Sandbox.Game;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using VRage;
using VRage.Components.Block;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.ContextMenu
{
	[Sandbox.Game.World.PreloadRequired]
	public class MyContextMenu : MyGuiControlParent
	{
		/// <summary>
		/// Optional entity the menu belongs to; its OnClosing event closes this menu, and its names
		/// supply the title when a controller has none.
		/// </summary>
		private MyEntity m_owner;

		/// <summary>
		/// Kept index-aligned with m_controlStack: entry i is the controller whose panel is
		/// m_controlStack[i].
		/// </summary>
		private List<MyContextMenuController> m_controllerStack;
		private List<MyGuiControlParent> m_controlStack;
		/// <summary>
		/// Separator i sits between panel i and panel i+1.
		/// </summary>
		private List<MyGuiControlBase> m_separatorStack;
		/// <summary>
		/// Popped panels stay in Controls here until Draw has faded their alpha to zero, then Draw
		/// removes them.
		/// </summary>
		private List<MyGuiControlParent> m_fadeOutStack;

		public MyContextMenuContext Context { get; private set; }
		public MyContextMenuDefinition Definition { get; private set; }

		private MyGuiControlLabel m_menuTitleControl;

		private Vector2 m_margin;
		private float m_separatorHeight;

		/// <summary>
		/// Seconds for each fade and resize animation; the progress fraction is squared, so after
		/// 0.1s of 0.2s the value is 0.25.
		/// </summary>
		private double m_animationDuration = 0.2;
		private double m_transitionTime;
		/// <summary>
		/// Target background size, recomputed each Draw; UpdateSize lerps toward it.
		/// </summary>
		private Vector2 DesiredSize = Vector2.Zero;
		private double m_resizeTime;

		private MyGuiControlImage m_backgroundImage;
		private MyGuiControlImage m_avatarImage;

		private MyGuiControlImage.StyleDefinition m_separatorStyle;

		public event Action<MyContextMenu> OnClosing;

		public MyContextMenu(MyContextMenuContext context, MyEntity owner = null, Vector2? position = null, MyContextMenuDefinition definition = null) : base(position)
		{
			// Without an override the menu is placed at (0, 0.35).
			HasPositionOverride = position != null;
			m_owner = owner;

			if (m_owner != null)
				m_owner.OnClosing += MenuOwnerOnClosing;

			if (!HasPositionOverride)
				Position = new Vector2(0f, 0.35f);
			Definition = definition;

			MyGuiSkinDefinition skin = MyGuiSkinManager.Skin;
			MyGuiSkinDefinition.MyContextMenuStyleDefinition styleDef = null;
			// definition is read here and again for CanBeClosed; a null definition leaves the
			// menu unstyled.
			bool hasStyle = (skin != null && definition != null && skin.ContextMenuStyles.TryGetValue(definition.StyleName, out styleDef));

			// The fallback margin is 5 pixels on each axis, converted to GUI units by dividing by
			// the optimal screen size.
			m_margin = (hasStyle ? styleDef.Margin : new Vector2(5, 5)/ MyGuiConstants.GUI_OPTIMAL_SIZE);
			m_separatorHeight = (hasStyle ? styleDef.SeparatorHeight : 0.005f/ MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

			Size = new Vector2(1.0f, 1.0f);
			OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;

			m_backgroundImage = new MyGuiControlImage();
			m_backgroundImage.Position = new Vector2(0f, 0.45f);
			m_backgroundImage.Size = new Vector2(0.15f, 0.1f);

			if (hasStyle)
			{
				MyGuiControlImage.StyleDefinition styleDefinition = null;
				
				if (skin.ImageStyles.TryGetValue(styleDef.ImageStyle, out styleDefinition))
					m_backgroundImage.ApplyStyle(styleDefinition);

				skin.ImageStyles.TryGetValue(styleDef.SeparatorStyle, out m_separatorStyle);
			}

			Controls.Add(m_backgroundImage);

			Context = context;
			CanBeClosed = definition != null && definition.CanBeClosed;
			m_controllerStack = new List<MyContextMenuController>();
			m_controlStack = new List<MyGuiControlParent>();
			m_fadeOutStack = new List<MyGuiControlParent>();
			m_separatorStack = new List<MyGuiControlBase>();

			m_menuTitleControl = new MyGuiControlLabel(new Vector2(0, -0.03f)) { Size = new Vector2(1f, 0.05f), OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER };
			if (hasStyle)
			{
				MyGuiControlLabel.StyleDefinition style = null;
				MyGuiSkinManager.Skin.LabelStyles.TryGetValue(styleDef.TitleLabelStyle, out style);
				m_menuTitleControl.ApplyStyle(style);
			}
			m_menuTitleControl.Visible = true;
			Controls.Add(m_menuTitleControl);

			if (hasStyle)
			{
				// The avatar is centre-aligned at Y 0.5; panels and background are laid out above
				// its upper half.
				m_avatarImage = new MyGuiControlImage(new Vector2(0, 0.5f), null, null, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
				m_avatarImage.BackgroundTexture = styleDef.Avatar;
				m_avatarImage.Size = styleDef.Avatar.Center.SizeGui;
				m_avatarImage.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
				Controls.Add(m_avatarImage);
			}
		}

		public override void Update()
		{
			base.Update();
			foreach (var controller in m_controllerStack)
				controller.Update();
		}

		public override void OnRemoving(bool cleanUp = true)
		{
			base.OnRemoving(cleanUp);
			// Removing the control from its parent also closes the menu, so the Context and the
			// OnClosing handlers are released.
			Close();
		}

		public bool AddController(MyDefinitionId controllerDefId, int position = -1)
		{
			// The default of -1 pushes on top of the stack; any other value replaces the panel at
			// that index and everything above it.
			var addToTop = (position == -1);

			MyContextMenuControllerDefinition controllerDef = MyDefinitionManager.Get<MyContextMenuControllerDefinition>(controllerDefId);
			MyContextMenuController controller = MyContextMenuFactory.CreateContextMenuController(controllerDefId);
			if (controller == null)
				return false;

			if (position == -1)
				position = m_controllerStack.Count;

			// The controller receives its final index before anything is popped, and returning
			// false aborts the add with the stack untouched.
			if (!controller.BeforeAddedToMenu(this, position))
				return false;

			if (!addToTop)
			{
				// Adding at an explicit index first pops every panel at or above it; the new panel
				// takes that index, so popping the last one does not close the menu.
				while (position < m_controllerStack.Count)
				{
					PopController(false);
				}
			}

			// The first panel of an empty menu restarts the whole-menu fade-in from alpha 0.
			if (m_controlStack.Count == 0)
			{
				// set transparency to 0 and initialize the timer for animation
				SetAlpha(0f);
				m_transitionTime = 0;
			}

			if (TopController != null)
				TopController.OnLostTopController();

			MyGuiControlParent newControl = controller.CreateControl();
			// Each new panel starts transparent and Draw fades it in independently of the menu.
			newControl.Alpha = 0f;
			newControl.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;

			Controls.Add(newControl);

			m_controllerStack.Add(controller);
			m_controlStack.Add(newControl);

			// Separators are only created between panels, which keeps separator count equal to
			// panel count minus one.
			if (m_controlStack.Count > 1)
			{
				MyGuiControlImage newSeparator = new MyGuiControlImage();
				newSeparator.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
				if (m_separatorStyle != null)
					newSeparator.ApplyStyle(m_separatorStyle);

				m_separatorStack.Add(newSeparator);

				Controls.Add(newSeparator);
			}

			string newTitle = MyTexts.GetString(controllerDef.Title);
			// An empty title string falls back in SetTitle to the owner's block or entity name.
			SetTitle(newTitle);

			// This resets m_resizeTime, so the background animates toward the new size.
			UpdateSizeAndControlPositions();
			TopController.OnBecameTopController();

			return true;
		}

		/// <summary>
		/// This forces the menu and every live panel to the same alpha; popped panels keep fading
		/// on their own.
		/// </summary>
		private void SetAlpha(float alpha)
		{
			Alpha = alpha;
			foreach (var control in m_controlStack)
				control.Alpha = alpha;
		}

		private void UpdateSize()
		{
			if (m_resizeTime < m_animationDuration)
			{
				m_resizeTime += MySandboxGame.SecondsSinceLastFrame;
				if (m_resizeTime > m_animationDuration)
				{
					m_resizeTime = m_animationDuration;
				}

				// The lerp factor grows quadratically and reaches 1 when the animation ends, so
				// the size lands exactly on DesiredSize.
				double slopeTime = m_resizeTime / m_animationDuration;
				slopeTime *= slopeTime;

				m_backgroundImage.Size = Vector2.Lerp(m_backgroundImage.Size, DesiredSize, (float)slopeTime);

				var avatarPosition = m_avatarImage != null ? m_avatarImage.Position : Vector2.Zero;
				// The background is kept half its height above the avatar's position, or above the
				// origin without an avatar.
				m_backgroundImage.Position = avatarPosition - new Vector2(0f, m_backgroundImage.Size.Y * 0.5f);

				UpdateControlPositions();
			}
		}

		public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
		{
			// if the alpha is set to less than 1, we should animate the transition
			if (m_transitionTime < m_animationDuration)
			{
				m_transitionTime += MySandboxGame.SecondsSinceLastFrame;

				if (m_transitionTime >= m_animationDuration)
				{
					m_transitionTime = m_animationDuration;
				}

				// Whole-menu fade-in: alpha equals the squared elapsed fraction, so 0.05s into
				// 0.2s gives 0.0625.
				double timeSlope = m_transitionTime / m_animationDuration;
				timeSlope *= timeSlope;

				SetAlpha((float)timeSlope);
			}

			// fade in for controlStack
			foreach (var control in m_controlStack)
			{
				if (control.Alpha < 1f)
				{
					// This inverts alpha = (elapsed/duration)^2 to recover elapsed time, adds this
					// frame, then reapplies the curve. For example, alpha 0.25 at 0.05s per frame
					// becomes 0.1s, then 0.15s, giving 0.5625.
					double time = control.Alpha;

					time = Math.Sqrt(time);

					time *= m_animationDuration;

					time += MySandboxGame.SecondsSinceLastFrame;

					time /= m_animationDuration;

					time *= time;

					control.Alpha = MyMath.Clamp((float)time, 0f, 1f);
				}
			}

			// fade out for fadeOutStack
			for (int index = m_fadeOutStack.Count - 1; index >= 0; index--)
			{
				var fadeControl = m_fadeOutStack[index];
				if (fadeControl.Alpha > 0f)
				{
					// This uses the same curve inverse as the fade-in, but time runs backwards.
					// Alpha 0.25 minus 0.05s gives 0.05s, which is alpha 0.0625. Clamping at zero
					// means the next frame removes the panel.
					double time = fadeControl.Alpha;

					time = Math.Sqrt(time);

					time *= m_animationDuration;

					time -= MySandboxGame.SecondsSinceLastFrame;
					if (time < 0) time = 0;

					time /= m_animationDuration;

					time *= time;

					fadeControl.Alpha = MyMath.Clamp((float)time, 0f, 1f);
				}
				else
				{
					m_fadeOutStack.Remove(fadeControl);

					Controls.Remove(fadeControl, true);
				}
			}

			DesiredSize = CalculateMenuSize();
			// A resize only restarts after the previous one has finished; during an animation, a
			// size change just retargets DesiredSize.
			if ((DesiredSize - m_backgroundImage.Size).LengthSquared() > 0f && m_resizeTime >= m_animationDuration)
			{
				m_resizeTime = 0;
			}

			UpdateSize();

			base.Draw(transitionAlpha, backgroundTransitionAlpha);
		}

		public void SetTitle(string newTitle)
		{
			if (string.IsNullOrEmpty(newTitle) && m_owner != null)
			{
				// For a block, the block definition's display name is preferred over the entity's
				// own name.
				var block = m_owner.Get<MyBlockComponent>();
				if (block != null)
					newTitle = block.Block.Definition.DisplayNameText;
				else
					newTitle = m_owner.DisplayNameText;
			}

			m_menuTitleControl.SetText(newTitle);
		}

		public void EraseTitle()
		{
			m_menuTitleControl.Text = "";
		}

		public void PopControllers(int index)
		{
			// Pops until only controllers 0 through index remain. An index of -1 pops them all,
			// and the last pop closes the menu screen.
			while (m_controllerStack.Count - 1 > index)
				PopController();

			if (m_controllerStack.Count > 0)
			{
				SetTitle(m_controllerStack[m_controllerStack.Count - 1].Title);
			}
		}

		public bool IsVisible
		{
			// Turns true once Draw has advanced the fade-in; hiding the menu resets it to false.
			get { return m_transitionTime > 0; }
		}

		public int NumberOfControllers
		{
			get { return m_controllerStack.Count; }
		}

		public bool HasPositionOverride { get; private set; }

		public MyEntity MenuOwner { get { return m_owner; } }

		public bool CanBeClosed { get; private set; }

		public void Close()
		{
			// Handlers run before the lists are cleared, so they can still inspect the
			// controllers.
			if (OnClosing != null)
				OnClosing(this);
			Clear();
		}

		public MyDefinitionId GetControllerDefinitionId(int position)
		{
			// An index past the top yields a default id instead of throwing.
			if (position >= m_controllerStack.Count)
				return new MyDefinitionId();
			return m_controllerStack[position].Definition.Id;
		}

		private void MenuOwnerOnClosing(MyEntity myEntity)
		{
			Close();
		}

		private Vector2 GetControlPosition(int position)
		{
			// first controller
			float avatarYSizeHalf = m_avatarImage != null ? m_avatarImage.Size.Y * 0.5f : 0f;

			// The bottom panel sits one margin above the avatar's top half, below Y 0.5. Each
			// higher panel sits above its separator, with one margin and the separator's height
			// between them.
			if (position <= 0)
				return new Vector2(0f, 0.5f) - new Vector2(0f, m_margin.Y + avatarYSizeHalf);
			// normal controller
			else
				return GetSeparatorPosition(position) - new Vector2(0f, m_margin.Y + m_separatorStack[position - 1].Size.Y);
		}

		// Get the position of the separator that is above the controller with the index of position.
		// For example, the top separator is above the top controller, so it has index of 1.
		private Vector2 GetSeparatorPosition(int position)
		{
			// The index is clamped to 1..panel count. The result is one margin above the top edge
			// of panel position-1, i.e. its Y minus its height minus the margin.
			if (position > m_controlStack.Count)
				position = m_controlStack.Count;
			if (position < 1)
				position = 1;

			if (m_controlStack.Count > 0)
			{
				return new Vector2(0f, m_controlStack[position - 1].PositionY - m_controlStack[position - 1].Size.Y - m_margin.Y);
			} 
			else
				return Position;
		}

		private Vector2 CalculateMenuSize()
		{
			Vector2 menuSize = Vector2.Zero;

			// Height is two margins plus the title, then a margin plus height for each panel and
			// separator, plus half the avatar. Example: margin 0.01, title 0.05 and one 0.2-high
			// panel give 0.28 before the avatar.
			menuSize.Y = 2.0f * m_margin.Y + m_menuTitleControl.Size.Y;

			for (int index = 0; index < m_controlStack.Count; index++)
			{
				menuSize.Y += m_margin.Y + m_controlStack[index].Size.Y;
				menuSize.X = Math.Max(menuSize.X, m_controlStack[index].Size.X + m_margin.X * 2f);
			}

			Vector2 textSize = m_menuTitleControl.GetTextSize();
			// Width is the widest panel plus side margins, but at least 110% of the title text
			// width.
			menuSize.X = Math.Max(menuSize.X, textSize.X * 1.1f);

			for (int index = 0; index < m_separatorStack.Count; index++)
			{
				menuSize.Y += m_margin.Y + m_separatorStack[index].Size.Y;
			}

			menuSize.Y += m_avatarImage != null ? m_avatarImage.Size.Y * 0.5f : 0f;

			return menuSize;
		}

		private void UpdateSizeAndControlPositions()
		{
			DesiredSize = CalculateMenuSize();
			m_resizeTime = 0;

			UpdateControlPositions();
		}

		private void UpdateControlPositions()
		{
			for (int index = 0; index < m_controlStack.Count; index++)
			{
				m_controlStack[index].Position = GetControlPosition(index);
			}

			for (int index = 0; index < m_separatorStack.Count; index++)
			{
				m_separatorStack[index].Position = GetSeparatorPosition(index + 1);
				// Separators span the target width minus side margins, not the current animated
				// width.
				m_separatorStack[index].Size = new Vector2(DesiredSize.X - m_margin.X * 2f, m_separatorHeight);
			}

			// The title sits centred just above the top panel; with no panels,
			// GetSeparatorPosition returns the menu's Position.
			m_menuTitleControl.Position = GetSeparatorPosition(m_controlStack.Count) - new Vector2(0f, m_menuTitleControl.Size.Y / 2f);
			m_menuTitleControl.Size = new Vector2(m_backgroundImage.Size.X - m_margin.X * 2f, m_menuTitleControl.Size.Y);
		}

		private void Clear()
		{
			m_controllerStack.Clear();
			m_controlStack.Clear();
			m_fadeOutStack.Clear();
			m_separatorStack.Clear();
			// Context is set to null after closing, so repeated Close calls close it only once.
			if (Context != null)
			{
				Context.Close();
				Context = null;
			}
		}

		public MyContextMenuController TopController
		{
			get
			{
				if (m_controllerStack.Count == 0)
					return null;

				return m_controllerStack[m_controllerStack.Count - 1];
			}
		}

		public void PopController(bool closeWhenEmpty = true)
		{
			MyContextMenuController topMenu = TopController;
			// The controller is notified while it is still on the stack, and AfterRemovedFromMenu
			// runs once it is unlinked.
			topMenu.OnLostTopController();

			m_controllerStack.Remove(topMenu);

			MyGuiControlParent topControl = m_controlStack[m_controlStack.Count - 1];
			// The panel is not removed from Controls here; Draw fades it out and then removes it.
			m_fadeOutStack.Insert(0, topControl);
			m_controlStack.RemoveAt(m_controlStack.Count - 1);

			topMenu.AfterRemovedFromMenu(this);

			if (m_separatorStack.Count > 0)
			{
				MyGuiControlBase topSeparator = m_separatorStack[m_separatorStack.Count - 1];
				// The separator has no fade and disappears immediately.
				Controls.Remove(topSeparator, true);
				m_separatorStack.RemoveAt(m_separatorStack.Count - 1);
			}

			if (TopController != null)
			{
				SetTitle(TopController.Title);
				TopController.OnBecameTopController();
			}
			else if (closeWhenEmpty)
				MyContextMenuScreen.CloseMenu();
		}

		protected override void OnVisibleChanged()
		{
			if (!Visible)
				m_transitionTime = 0; //re-animate if the user re-opens it

			base.OnVisibleChanged();
		}
	}
}
