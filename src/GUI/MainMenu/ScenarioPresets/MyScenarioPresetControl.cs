/*
 * Builds a scenario preset card for the main menu with a thumbnail, a wrapped description and a
 * start button, plus gear and delete buttons in the top corners supplied by the decorated panel.
 * The children are laid out relative to the panel's centre on every size change. Text and button
 * sizes are scaled by the panel width divided by MinimumSize.X, starting from baselines captured
 * once in the constructor. Button clicks become OnPlayClicked, OnCustomizeClicked or
 * OnDeleteClicked, each carrying this control, and they are ignored while the panel is partly
 * transparent.
 */
using Sandbox.Game.GUI.Controls;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.MainMenu.ScenarioPresets;

public class MyScenarioPresetControl : MyDecoratedPanel
{
	public delegate void ScenarioPresetDelegate(MyScenarioPresetControl scenarioControl);

	private MyGuiControlImage m_thumbnailImage;

	private MyGuiControlLabel m_description;

	private MyGuiControlImageButton m_startButton;

	private float m_descriptionTextScale;

	private Vector2 m_buttonSize;

	private float m_buttonTextScale;

	public static readonly Vector2 MinimumSize = new Vector2(390f, 487.5f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

	public static readonly Vector2 MaximumSize = new Vector2(460f, 575f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

	public string Thumbnail
	{
		get
		{
			// An image with no textures reports an empty string rather than null.
			if (m_thumbnailImage.Textures == null || m_thumbnailImage.Textures.Length == 0)
			{
				return string.Empty;
			}
			return m_thumbnailImage.Textures[0];
		}
		set
		{
			if (Thumbnail != value)
			{
				m_thumbnailImage.SetTexture(value);
			}
		}
	}

	public string Description
	{
		get
		{
			return m_description.Text;
		}
		set
		{
			if (m_description.Text != value)
			{
				m_description.Text = value;
				m_description.TextScale = m_descriptionTextScale;
				// Wrapping is done at the minimum inner width with unscaled text, and only then is
				// the scale raised by the width ratio, so line breaks stay the same at any card
				// size; for example, a 460-wide card scales text by 460/390, about 1.18.
				m_description.Wordwrap(MinimumSize.X - Padding.HorizontalSum);
				float widthScale = base.Size.X / MinimumSize.X;
				m_description.TextScale = m_descriptionTextScale * widthScale;
			}
		}
	}

	public bool StartImmediately
	{
		get
		{
			// The button's label is the only record of this flag, so the getter compares it with
			// the localized Play text.
			return m_startButton.Text == MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_Play);
		}
		set
		{
			m_startButton.Text = (value ? MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_Play) : MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Customize));
		}
	}

	public bool AllowStart
	{
		get
		{
			return m_startButton.Enabled;
		}
		set
		{
			m_startButton.Enabled = value;
		}
	}

	public MyGuiControlImageButton StartButton => m_startButton;

	public event ScenarioPresetDelegate OnPlayClicked;

	public event ScenarioPresetDelegate OnCustomizeClicked;

	public event ScenarioPresetDelegate OnDeleteClicked;

	public MyScenarioPresetControl(bool isDefaultScenario)
		: base(isDefaultScenario ? MyDecoratedPanel.PanelStyle.Flat : MyDecoratedPanel.PanelStyle.Bordered)
	{
		m_thumbnailImage = new MyGuiControlImage();
		m_thumbnailImage.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
		base.Controls.Insert(base.DecorationLayer, m_thumbnailImage);
		m_description = new MyGuiControlLabel();
		m_description.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
		m_description.ApplyStyle(MyStringId.GetOrCompute("ContextMenuSliderLabel"));
		base.Controls.Insert(base.DecorationLayer, m_description);
		// This text scale, and the button size and text scale read below, are captured after
		// styling and serve as the ratio-1 baselines for all later scaling.
		m_descriptionTextScale = m_description.TextScale;
		m_startButton = new MyGuiControlImageButton();
		m_startButton.ApplyStyle("DecoratedPanel_Button");
		m_startButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
		m_startButton.Text = MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_Play);
		m_startButton.ButtonClicked += HandleStartButtonClicked;
		base.Controls.Insert(base.DecorationLayer, m_startButton);
		m_buttonSize = m_startButton.Size;
		m_buttonTextScale = m_startButton.TextScale;
		ApplyTopLeftButtonStyle("DecoratedPanel_GearButton");
		SetTopLeftButtonTooltip(MyMedievalTexts.NewGameScreen_Preset_Configure);
		SetTopRightButtonTooltip(MyMedievalTexts.NewGameScreen_Preset_Delete);
		OnTopRightButtonClicked += HandleCloseClicked;
		OnTopLeftButtonClicked += HandleConfigureClicked;
	}

	protected override void ClearEvents()
	{
		this.OnPlayClicked = null;
		this.OnCustomizeClicked = null;
		this.OnDeleteClicked = null;
		base.ClearEvents();
	}

	protected override void OnSizeChanged()
	{
		base.OnSizeChanged();
		MyGuiBorderThickness padding = Padding;
		float widthScale = base.Size.X / MinimumSize.X;
		float innerWidth = base.Size.X - padding.HorizontalSum;
		float thumbnailAspect = 0.75f;
		m_thumbnailImage.Size = new Vector2(innerWidth, innerWidth * thumbnailAspect);
		// Positions are measured from the panel centre, so a Y of -0.5*Size.Y + padding.Top is the
		// inner top edge; the thumbnail hangs from there in a 4:3 box.
		m_thumbnailImage.Position = new Vector2(0f, -0.5f * base.Size.Y + padding.Top);
		m_description.Size = new Vector2(innerWidth, innerWidth * thumbnailAspect);
		// The description starts at the thumbnail's left edge, which is half its width left of
		// centre, and sits 5 optimal-size pixels below it.
		m_description.Position = m_thumbnailImage.Position + new Vector2(-0.5f * m_description.Size.X, m_thumbnailImage.Size.Y + 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
		m_description.TextScale = m_descriptionTextScale * widthScale;
		m_startButton.Size = m_buttonSize * widthScale;
		m_startButton.Position = new Vector2(0f, 0.5f * base.Size.Y - padding.Bottom);
		m_startButton.TextScale = m_buttonTextScale * widthScale;
		// The title width is 260 optimal-size pixels at minimum width and grows by the same width
		// ratio.
		base.TitleFixedWidth = 260f / MyGuiConstants.GUI_OPTIMAL_SIZE.X * widthScale;
	}

	public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
	{
		float widthScale = base.Size.X / MinimumSize.X;
		// The button's text scale is reapplied before every draw so that it follows the current
		// width.
		m_startButton.TextScale = m_buttonTextScale * widthScale;
		base.Draw(transitionAlpha, backgroundTransitionAlpha);
	}

	private void HandleStartButtonClicked(MyGuiControlImageButton obj)
	{
		// Clicks are ignored until the panel's alpha reaches 1.
		if (!(base.Alpha < 1f))
		{
			if (StartImmediately)
			{
				this.OnPlayClicked?.Invoke(this);
			}
			else
			{
				this.OnCustomizeClicked?.Invoke(this);
			}
		}
	}

	private void HandleConfigureClicked(MyDecoratedPanel obj)
	{
		if (!(base.Alpha < 1f))
		{
			this.OnCustomizeClicked?.Invoke(this);
		}
	}

	private void HandleCloseClicked(MyDecoratedPanel obj)
	{
		if (!(base.Alpha < 1f))
		{
			this.OnDeleteClicked?.Invoke(this);
		}
	}
}
