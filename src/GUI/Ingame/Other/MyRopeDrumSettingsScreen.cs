/*
 * Builds a window that shows a rope drum's current rope length and lets the player edit the drum's
 * minimum and maximum winding lengths. The constructor stores the drum and then calls
 * RecreateControls. RecreateControls reads the drum's winding ranges to bound two sliders and
 * wires up their change events and buttons. Each handler keeps the minimum no greater than the
 * maximum, then writes both slider values into the drum through UpdateRopeConstraint. Update
 * refreshes the length label every frame while a rope is attached.
 */
using Medieval.Entities.Components.Mechanical;
using Sandbox.Game.GUI.Controls;
using Sandbox.Gui.Layouts;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Other
{
  public class MyRopeDrumSettingsScreen : MyGuiScreenBase
  {
    private MyDecoratedPanel m_panel;
    private MyGuiControlLabel m_currentLengthLabel;

    private MyLabelledSlider m_minimumLengthSlider;
    private MyLabelledSlider m_maximumLengthSlider;
    
    /// <summary>
    /// Drum being edited. It is assigned once in the constructor, before RecreateControls first
    /// dereferences it.
    /// </summary>
    MyRopeDrumComponent m_drum;
      
    public override string GetFriendlyName()
    {
      return "MyGuiScreenLockableDrumSettings";
    }

    public override bool Update(bool hasFocus)
    {
      // The label refreshes only while a rope is attached; without a rope it keeps whatever text
      // was last set here or in RecreateControls.
      if (m_drum.Rope != null)
      {
        m_currentLengthLabel.Text = string.Format("Current length: {0:0.0}m", m_drum.Rope.CurrentLength);
      }
      return base.Update(hasFocus);
    }

    public MyRopeDrumSettingsScreen(MyRopeDrumComponent drum)
      : base(new Vector2?(Vector2.Zero), null, new Vector2?(Vector2.One), false, null, 0.0f, 0.0f)
    {
      CanHideOthers = false;
      m_isTopScreen = true;

      m_drum = drum;

      // RecreateControls reads m_drum, so it must run after the assignment above.
      RecreateControls(true);
    }

    public override void RecreateControls(bool constructor)
    {
      base.RecreateControls(constructor);


      m_panel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Window);
      // Stacks children vertically and centred, using the panel padding as the border and 5
      // optimal-size pixels of spacing converted to normalized GUI units.
      m_panel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, new MyGuiBorderThickness?(m_panel.Padding), 5 / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
      m_panel.Size = new Vector2(640, 570) / MyGuiConstants.GUI_OPTIMAL_SIZE;
      m_panel.Title = MyTexts.GetString(MyMedievalTexts.ScreenCaptionLockableDrumSettings);
      m_panel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER;
      // Anchors the panel's right edge, vertically centred, 54 units in from the right of the
      // screen.
      m_panel.Position = MyGuiManager.ComputeFullscreenGuiCoordinate(MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER, 54, 0);
      m_panel.OnTopRightButtonClicked += HandleCloseClicked;
      Controls.Add(m_panel);


      // Only minLength and maxMaxLength are used below; together they bound both sliders, so the
      // two share one span from the lowest allowed minimum to the highest allowed maximum.
      float minLength, maxLength;
      m_drum.CalculateMinWindingRange(out minLength, out maxLength);

      float minMaxLength, maxMaxLength;
      m_drum.CalculateMaxWindingRange(out minMaxLength, out maxMaxLength);


      m_currentLengthLabel = new MyGuiControlLabel();
      m_currentLengthLabel.LayoutStyle = MyGuiControlLayoutStyle.Header;
      m_panel.Insert(m_currentLengthLabel);
      if (m_drum.Rope != null)
      {
        m_currentLengthLabel.Text = string.Format("Current length: {0:0.0}m", m_drum.Rope.CurrentLength);
      }
      else
      {
        m_currentLengthLabel.Text = "Current length: No rope connected";
      }

      // An empty 10x10 parent serves as a spacer between control groups in the vertical layout.
      MyGuiControlParent par = new MyGuiControlParent();
      par.Size = new Vector2(10f, 10f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

      m_panel.Insert(par);

      m_minimumLengthSlider = new MyLabelledSlider(MyTexts.GetString(MyMedievalTexts.ScreenLockableDrum_MinLength), m_drum.MinWindingLength, minLength, maxMaxLength);
      m_minimumLengthSlider.ValueFormat = "{0:0.0}m";
      m_minimumLengthSlider.ValueChanged += OnMinimumLengthChanged;
      m_panel.Insert(m_minimumLengthSlider);

      MyGuiControlImageButton minimumToCurrent = new MyGuiControlImageButton();
      minimumToCurrent.ApplyStyle("DecoratedPanel_Button");
      minimumToCurrent.SetTextAndTooltip(MyMedievalTexts.ScreenLockableDrum_SetCurrent);
      minimumToCurrent.ButtonClicked += SetMinimumToCurrentClicked;
      // Set-to-current and detach need an attached rope; their enabled state is fixed when the
      // controls are built.
      minimumToCurrent.Enabled = m_drum.Rope != null;
      m_panel.Insert(minimumToCurrent);

      par = new MyGuiControlParent();
      par.Size = new Vector2(10f, 10f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

      m_panel.Insert(par);

      m_maximumLengthSlider = new MyLabelledSlider(MyTexts.GetString(MyMedievalTexts.ScreenLockableDrum_MaxLength), m_drum.MaxWindingLength, minLength, maxMaxLength);
      m_maximumLengthSlider.ValueFormat = "{0:0.0}m";
      m_maximumLengthSlider.ValueChanged += OnMaximumLengthChanged;
      m_panel.Insert(m_maximumLengthSlider);

      MyGuiControlImageButton maximumToCurrent = new MyGuiControlImageButton();
      maximumToCurrent.ApplyStyle("DecoratedPanel_Button");
      maximumToCurrent.SetTextAndTooltip(MyMedievalTexts.ScreenLockableDrum_SetCurrent);
      maximumToCurrent.ButtonClicked += SetMaximumToCurrentClicked;
      maximumToCurrent.Enabled = m_drum.Rope != null;
      m_panel.Insert(maximumToCurrent);

      par = new MyGuiControlParent();
      par.Size = new Vector2(10f, 10f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

      m_panel.Insert(par);

      MyGuiControlImageButton detachRope = new MyGuiControlImageButton();
      detachRope.ApplyStyle("DecoratedPanel_Button");
      detachRope.SetTextAndTooltip(MyMedievalTexts.ScreenLockableDrum_DetachRope);
      detachRope.ButtonClicked += DetachRope;
      detachRope.Enabled = m_drum.Rope != null;
      m_panel.Insert(detachRope);
    }

    /// <summary>
    /// Copies both slider values to the drum. Each handler calls this last, after its clamping, so
    /// the drum receives the already adjusted pair.
    /// </summary>
    void UpdateRopeConstraint()
    {
      m_drum.MinWindingLength = m_minimumLengthSlider.Value;
      m_drum.MaxWindingLength = m_maximumLengthSlider.Value;
    }

    void OnMinimumLengthChanged(MyLabelledSlider slider, float newValue)
    {
      // Raising the minimum above the maximum drags the maximum up with it; for example, a minimum
      // of 12 with a maximum of 10 leaves both at 12.
      if (m_maximumLengthSlider.Value < m_minimumLengthSlider.Value)
      {
        m_maximumLengthSlider.Value = m_minimumLengthSlider.Value;
      }

      UpdateRopeConstraint();
    }

    void SetMinimumToCurrentClicked(MyGuiControlImageButton obj)
    {
      if (m_drum.Rope == null)
      {
        return;
      }

      float minLength, maxLength;
      m_drum.CalculateMinWindingRange(out minLength, out maxLength);

      float minMaxLength, maxMaxLength;
      m_drum.CalculateMaxWindingRange(out minMaxLength, out maxMaxLength);

      // Ignores a current length outside the sliders' span; for example, with a span of 2..30 and
      // the rope at 35, nothing changes.
      if (m_drum.Rope.CurrentLength < minLength || m_drum.Rope.CurrentLength > maxMaxLength)
      {
        // Cannot set minimum as current is outside range
        return;
      }

      m_minimumLengthSlider.Value = m_drum.Rope.CurrentLength;

      // Same rule as when the slider moves: the maximum follows the new minimum upward.
      if (m_maximumLengthSlider.Value < m_minimumLengthSlider.Value)
      {
        m_maximumLengthSlider.Value = m_minimumLengthSlider.Value;
      }

      UpdateRopeConstraint();
    }

    void OnMaximumLengthChanged(MyLabelledSlider slider, float newValue)
    {
      // The maximum may not drop below the rope's current length; for example, dragging it to 4
      // with the rope at 6.5 snaps the slider back to 6.5. Without a rope, any value in the span
      // is kept.
      if (m_drum.Rope != null && newValue < m_drum.Rope.CurrentLength)
      {
        m_maximumLengthSlider.Value = m_drum.Rope.CurrentLength;
      }

      // After any snap, a maximum now below the minimum pulls the minimum down to match.
      if (m_minimumLengthSlider.Value > m_maximumLengthSlider.Value)
      {
        m_minimumLengthSlider.Value = m_maximumLengthSlider.Value;
      }

      UpdateRopeConstraint();
    }

    void SetMaximumToCurrentClicked(MyGuiControlImageButton obj)
    {
      if (m_drum.Rope == null)
      {
        return;
      }

      float minLength, maxLength;
      m_drum.CalculateMinWindingRange(out minLength, out maxLength);

      float minMaxLength, maxMaxLength;
      m_drum.CalculateMaxWindingRange(out minMaxLength, out maxMaxLength);

      // The same span check as for the minimum, so a current length the slider cannot show is not
      // applied.
      if (m_drum.Rope.CurrentLength < minLength || m_drum.Rope.CurrentLength > maxMaxLength)
      {
        // Cannot set maximum as current is outside range
        return;
      }

      m_maximumLengthSlider.Value = m_drum.Rope.CurrentLength;

      // Lowering the maximum to the current length pulls the minimum down if it was higher.
      if (m_minimumLengthSlider.Value > m_maximumLengthSlider.Value)
      {
        m_minimumLengthSlider.Value = m_maximumLengthSlider.Value;
      }

      UpdateRopeConstraint();
    }

    void HandleCloseClicked(MyDecoratedPanel obj)
    {
      this.CloseScreen();
    }

    void DetachRope(MyGuiControlImageButton sender)
    {
      // Detaching goes through the drum; this screen stays open afterwards.
      m_drum.DetachRopes();
    }
  }
}
