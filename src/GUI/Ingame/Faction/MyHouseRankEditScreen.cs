/*
 * A dialog for creating or editing a faction rank. It shows a name textbox and nine permission
 * checkboxes, each pre-ticked from the permissions passed in. A control is enabled only when the
 * local player's own rank holds that permission, and the name box needs ManageRanks. OK closes the
 * screen, rebuilds a flag set from the checkboxes and raises OnRankEdited with the original rank
 * index, while Cancel only closes. Nothing here writes to the faction itself; the change is handed
 * to subscribers of the event.
 */
using Medieval.GameSystems.Factions;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Game;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Faction
{
	public class MyHouseRankEditScreen : MyGuiScreenBase
	{
		#region Fields

		private MyDecoratedPanel m_mainPanel;
		private MyGuiControlTextbox m_textboxTitle;
		private MyGuiControlCheckbox m_checkboxAcceptDeny;
		private MyGuiControlCheckbox m_checkboxKick;
		private MyGuiControlCheckbox m_checkboxPromoteDemote;
		private MyGuiControlCheckbox m_checkboxEditPublicInformation;
		private MyGuiControlCheckbox m_checkboxEditPrivateInformation;
		private MyGuiControlCheckbox m_checkboxManageRanks;
		private MyGuiControlCheckbox m_checkboxManageDiplomacy;
		private MyGuiControlCheckbox m_checkboxEditFactionNameAndTag;
		private MyGuiControlCheckbox m_checkboxEditFactionBanner;

		/// <summary>
		/// The permissions shown when the screen opens. OnOkClick replaces them with the set read
		/// back from the checkboxes.
		/// </summary>
		private FactionPermission m_permissions;
		/// <summary>
		/// -1 stands for a new rank: RecreateControls then shows the create header instead of the
		/// edit one. The same value is passed back unchanged through OnRankEdited.
		/// </summary>
		private int m_rankIndex = -1;
		private string m_name = string.Empty;
		#endregion

		#region Events

		/// <summary>
		/// Raised only from OnOkClick, after the screen has been closed; Cancel never raises it.
		/// </summary>
		public event RankEditedDelegate OnRankEdited;

		public delegate void RankEditedDelegate(int rankIndex, string newName, FactionPermission permissions);
		#endregion

		/// <summary>
		/// Controls are built right away, so the constructor already reads MySession.Static and the
		/// faction of the local identity.
		/// </summary>
		public MyHouseRankEditScreen(int rankIndex, string name, FactionPermission permissions)
			: base(centerScreen: MyGuiManager.ComputeFullscreenGuiCoordinate(MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 54, 54))
		{
			CanHideOthers = false;
			EnabledBackgroundFade = true;
			m_isTopScreen = true;
			m_rankIndex = rankIndex;
			m_name = name;
			m_permissions = permissions;

			RecreateControls(true);
		}

		public override string GetFriendlyName()
		{
			return "MyHouseRankEditScreen";
		}

		public override void RecreateControls(bool constructor)
		{
			base.RecreateControls(constructor);

			m_mainPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Default);
			m_mainPanel.Size = new Vector2(0.43f, 0.75f);
			m_mainPanel.Title = MyTexts.GetString(m_rankIndex == -1 ? MyMedievalTexts.ScreenFaction_CreateRank_Header : MyMedievalTexts.ScreenFaction_EditRank_Header);
			m_mainPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.CENTER, new MyGuiBorderThickness?(m_mainPanel.Padding), 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			this.Controls.Add(m_mainPanel);

			// The player's own rank permissions. A player with no faction, or with no rank in it,
			// gets None, which leaves every control below disabled.
			FactionPermission playerPermissions = FactionPermission.None;
			var faction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);
			if (faction != null)
			{
				var playerRank = faction.GetMemberRank(MySession.Static.LocalIdentityId);
				if (playerRank != null)
					playerPermissions = playerRank.Permissions;
			}

			// These controls check for the enablement status of the controls declared above and
			// assign the correct focus accordingly.
			MyGuiControlBase firstFocusableControl = null;

			MyLabelledControl titleControl = new MyLabelledControl(true);
			titleControl.LayoutStyle = MyGuiControlLayoutStyle.FlexibleHorizontalStretch;
			// Sizes are given in reference pixels and divided by GUI_OPTIMAL_SIZE to get
			// normalized screen units.
			titleControl.Size = new Vector2(100f, 125f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			titleControl.Label = MyTexts.GetString(MyMedievalTexts.ScreenFaction_CreateRank_Title);
			this.m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, titleControl);

			m_textboxTitle = new MyGuiControlTextbox(null, m_name);
			m_textboxTitle.LayoutStyle = MyGuiControlLayoutStyle.Stretch;
			m_textboxTitle.ApplyStyle("TextboxWithoutBackground");
			m_textboxTitle.TextScale = 0.9f;
			m_textboxTitle.SlidingWindowOffset = 0.0005f;
			m_textboxTitle.SetToolTip(MyMedievalTexts.ScreenFaction_CreateRank_Title_Tooltip);
			// Renaming the rank is tied to ManageRanks rather than to a permission of its own.
			m_textboxTitle.Enabled = playerPermissions.HasFlag(FactionPermission.ManageRanks);

			titleControl.Child = m_textboxTitle;
			// Each ?? keeps the first enabled control found, in creation order: the textbox, then
			// the checkboxes as created below. Example: if the player's rank holds only Kick, the
			// textbox is disabled and focus lands on the Kick box. With no permissions, focus ends
			// up null.
			firstFocusableControl = firstFocusableControl ?? (m_textboxTitle.Enabled ? m_textboxTitle : null);
			m_checkboxEditFactionNameAndTag = CreatePermissionCheckbox(FactionPermission.EditFactionNameAndTag);
			firstFocusableControl = firstFocusableControl ?? (m_checkboxEditFactionNameAndTag.Enabled ? m_checkboxEditFactionNameAndTag : null);
			m_checkboxEditPublicInformation = CreatePermissionCheckbox(FactionPermission.EditPublicInformation);
			firstFocusableControl = firstFocusableControl ?? (m_checkboxEditPublicInformation.Enabled ? m_checkboxEditPublicInformation : null);
			m_checkboxEditPrivateInformation = CreatePermissionCheckbox(FactionPermission.EditPrivateInformation);
			firstFocusableControl = firstFocusableControl ?? (m_checkboxEditPrivateInformation.Enabled ? m_checkboxEditPrivateInformation : null);
			m_checkboxEditFactionBanner = CreatePermissionCheckbox(FactionPermission.EditFactionBanner);
			firstFocusableControl = firstFocusableControl ?? (m_checkboxEditFactionBanner.Enabled ? m_checkboxEditFactionBanner : null);
			m_checkboxManageDiplomacy = CreatePermissionCheckbox(FactionPermission.ManageDiplomacy);
			firstFocusableControl = firstFocusableControl ?? (m_checkboxManageDiplomacy.Enabled ? m_checkboxManageDiplomacy : null);
			m_checkboxAcceptDeny = CreatePermissionCheckbox(FactionPermission.AcceptDeny);
			firstFocusableControl = firstFocusableControl ?? (m_checkboxAcceptDeny.Enabled ? m_checkboxAcceptDeny : null);
			m_checkboxKick = CreatePermissionCheckbox(FactionPermission.Kick);
			firstFocusableControl = firstFocusableControl ?? (m_checkboxKick.Enabled ? m_checkboxKick : null);
			m_checkboxPromoteDemote = CreatePermissionCheckbox(FactionPermission.PromoteDemote);
			firstFocusableControl = firstFocusableControl ?? (m_checkboxPromoteDemote.Enabled ? m_checkboxPromoteDemote : null);
			m_checkboxManageRanks = CreatePermissionCheckbox(FactionPermission.ManageRanks);
			firstFocusableControl = firstFocusableControl ?? (m_checkboxManageRanks.Enabled ? m_checkboxManageRanks : null);
			FocusedControl = firstFocusableControl;

			MyGuiControlImageButton okButton = new MyGuiControlImageButton("Button", null, null, null,
				MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, null, MyTexts.Get(MyCommonTexts.Ok),
				highlightType: MyGuiControlHighlightType.WHEN_CURSOR_OVER, onButtonClick: OnOkClick);
			okButton.ApplyStyle("BookButton");
			// Centered in the left half of the panel, a quarter width left of center. It is raised
			// from the bottom edge by half the bottom padding and half the button height, and
			// Cancel mirrors it on the right.
			okButton.Position = new Vector2(
				(-0.25f * m_mainPanel.Size.X),
				(0.5f * m_mainPanel.Size.Y) - (0.5f * m_mainPanel.Padding.Bottom) - (0.5f * okButton.Size.Y));
			okButton.LayoutStyle = MyGuiControlLayoutStyle.FlexibleVerticalStretch;
			m_mainPanel.Controls.Add(okButton);

			MyGuiControlImageButton cancelButton = new MyGuiControlImageButton("Button", null, null, null,
				MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, null, MyTexts.Get(MyCommonTexts.Cancel),
				highlightType: MyGuiControlHighlightType.WHEN_CURSOR_OVER, onButtonClick: OnCancelClick);
			cancelButton.ApplyStyle("BookButton");
			cancelButton.Position = new Vector2(
				(0.25f * m_mainPanel.Size.X),
				(0.5f * m_mainPanel.Size.Y) - (0.5f * m_mainPanel.Padding.Bottom) - (0.5f * cancelButton.Size.Y));
			cancelButton.LayoutStyle = MyGuiControlLayoutStyle.FlexibleVerticalStretch;
			m_mainPanel.Controls.Add(cancelButton);
		}

		/// <summary>
		/// Builds one row (a checkbox plus a label) for a permission, inserts it into the main
		/// panel and returns the checkbox so OnOkClick can read it. The tick comes from the edited
		/// rank's permissions, and enablement comes from the local player's, so only permissions
		/// the player holds get enabled controls.
		/// </summary>
		private MyGuiControlCheckbox CreatePermissionCheckbox(FactionPermission permission)
		{
			// Same player-permission lookup as in RecreateControls, repeated for each row.
			FactionPermission playerPermissions = FactionPermission.None;
			var faction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);
			if (faction != null)
			{
				var playerRank = faction.GetMemberRank(MySession.Static.LocalIdentityId);
				if (playerRank != null)
					playerPermissions = playerRank.Permissions;
			}

			bool permissionEnabled = m_permissions.HasFlag(permission);
			bool comparedPermissionEnbled = playerPermissions.HasFlag(permission);

			MyGuiControlParent parent = new MyGuiControlParent();
			parent.Size = new Vector2(10f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			parent.LayoutStyle = MyGuiControlLayoutStyle.FlexibleHorizontalStretch;
			parent.Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.CENTER, null, 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);

			MyGuiControlCheckbox checkbox = new MyGuiControlCheckbox(null, null, null, false, MyGuiControlCheckboxStyleEnum.Default);
			checkbox.ApplyStyle(MyGuiSkinManager.Skin.DefaultCheckbox);
			checkbox.IsChecked = permissionEnabled;
			// The dictionary indexer throws KeyNotFoundException for a permission missing from
			// PermissionLocalizationTable, so every permission passed here needs an entry.
			checkbox.SetToolTip(PermissionLocalizationTable[permission].Tooltip, true);
			checkbox.Enabled = comparedPermissionEnbled;
			parent.Controls.Add(checkbox);

			MyGuiControlLabel title = new MyGuiControlLabel();
			title.SetTextAndTooltip(PermissionLocalizationTable[permission], true);
			title.Enabled = comparedPermissionEnbled;
			parent.Controls.Add(title);

			m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, parent);

			return checkbox;
		}

		/// <summary>
		/// Starts from None and ORs in each ticked box, so any bit of the original permissions
		/// outside these nine is dropped. A disabled box still contributes its initial tick.
		/// Example: a rank with Kick|ManageRanks is edited by a player holding only Kick, who
		/// unticks Kick; the result is ManageRanks alone.
		/// </summary>
		protected void OnOkClick(MyGuiControlImageButton sender) {
			// The screen is closed first; the textbox and checkboxes are still read afterwards,
			// before the event fires.
			CloseScreenNow();
			// Save and post event
			m_name = m_textboxTitle.Text;
			m_permissions = FactionPermission.None;

			if (m_checkboxAcceptDeny.IsChecked)
				m_permissions |= FactionPermission.AcceptDeny;
			if (m_checkboxKick.IsChecked)
				m_permissions |= FactionPermission.Kick;
			if (m_checkboxPromoteDemote.IsChecked)
				m_permissions |= FactionPermission.PromoteDemote;
			if (m_checkboxEditPublicInformation.IsChecked)
				m_permissions |= FactionPermission.EditPublicInformation;
			if (m_checkboxEditPrivateInformation.IsChecked)
				m_permissions |= FactionPermission.EditPrivateInformation;
			if (m_checkboxManageRanks.IsChecked)
				m_permissions |= FactionPermission.ManageRanks;
			if (m_checkboxManageDiplomacy.IsChecked)
				m_permissions |= FactionPermission.ManageDiplomacy;
			if (m_checkboxEditFactionNameAndTag.IsChecked)
				m_permissions |= FactionPermission.EditFactionNameAndTag;
			if (m_checkboxEditFactionBanner.IsChecked)
				m_permissions |= FactionPermission.EditFactionBanner;

			// rankIndex is passed through as given, so subscribers receive -1 for a rank created
			// through this screen.
			OnRankEdited?.Invoke(m_rankIndex, m_name, m_permissions);
		}

		protected void OnCancelClick(MyGuiControlImageButton sender)
		{
			// Don't save and close
			CloseScreenNow();
		}

		/// <summary>
		/// Maps each of the nine permissions to its label and tooltip strings. Being static, it is
		/// initialized before any constructor runs RecreateControls, which reads it for every
		/// checkbox row.
		/// </summary>
		private static Dictionary<FactionPermission, TextTooltipTuple> PermissionLocalizationTable = new Dictionary<FactionPermission, TextTooltipTuple>()
		{
			{ FactionPermission.AcceptDeny, new TextTooltipTuple("Faction_Permission_AcceptDeny", "Faction_Permission_AcceptDeny_Tooltip") },
			{ FactionPermission.Kick, new TextTooltipTuple("Faction_Permission_Kick", "Faction_Permission_Kick_Tooltip") },
			{ FactionPermission.PromoteDemote, new TextTooltipTuple("Faction_Permission_PromoteDemote", "Faction_Permission_PromoteDemote_Tooltip") },
			{ FactionPermission.EditPublicInformation, new TextTooltipTuple("Faction_Permission_EditPublicInformation", "Faction_Permission_EditPublicInformation_Tooltip") },
			{ FactionPermission.EditPrivateInformation, new TextTooltipTuple("Faction_Permission_EditPrivateInformation", "Faction_Permission_EditPrivateInformation_Tooltip") },
			{ FactionPermission.ManageRanks, new TextTooltipTuple("Faction_Permission_ManageRanks", "Faction_Permission_ManageRanks_Tooltip") },
			{ FactionPermission.ManageDiplomacy, new TextTooltipTuple("Faction_Permission_ManageDiplomacy", "Faction_Permission_ManageDiplomacy_Tooltip") },
			{ FactionPermission.EditFactionNameAndTag, new TextTooltipTuple("Faction_Permission_EditFactionNameAndTag", "Faction_Permission_EditFactionNameAndTag_Tooltip") },
			{ FactionPermission.EditFactionBanner, new TextTooltipTuple("Faction_Permission_EditFactionBanner", "Faction_Permission_EditFactionBanner_Tooltip") },
		};
	}
}
