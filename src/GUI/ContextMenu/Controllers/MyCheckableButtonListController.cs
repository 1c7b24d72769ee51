/*
 * Makes each button of the base grid show and toggle one bool in an array data source, looked up
 * through the definition's DataId. After the base builds the buttons, and again on every Update,
 * each image button's checked state is set from the element at its position among the image
 * buttons. A click flips the element at the button's Index.
 */
using Medieval.Definitions.GUI.Controllers;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using ObjectBuilders.GUI;
using Sandbox.Graphics.GUI;

namespace Medieval.GUI.ContextMenu.Controllers
{
	[MyContextMenuControllerType(typeof(MyObjectBuilder_CheckableButtonListController), true)]
	public class MyCheckableButtonListController : MyButtonListController
    {
		IMyArrayDataSource<bool> m_dataSource = null;

		private IMyArrayDataSource<bool> DataSource
		{
			get
			{
				// The lookup is retried on each access until it succeeds; with a null-or-empty
				// DataId it stays null, so every button shows unchecked and clicks change nothing.
				if (m_dataSource == null)
				{
					var def = m_definition as MyCheckableButtonListControllerDefinition;

					if (def.DataId != VRage.Utils.MyStringId.NullOrEmpty)
						m_dataSource = m_menu.Context.GetDataSource<IMyArrayDataSource<bool>>(def.DataId);
				}

				return m_dataSource;
			}
		}

		public override void Update()
		{
			base.Update();

			UpdateButtonState();
		}

		public override MyGuiControlParent CreateControl()
		{
			m_controlsParent = base.CreateControl();

			UpdateButtonState();

			return m_controlsParent;
		}

		protected override void OnButtonClicked(MyGuiControlImageButton button)
		{
			base.OnButtonClicked(button);

			if (DataSource != null)
				DataSource.SetData(button.Index, !DataSource.GetData(button.Index));
		}

		private void UpdateButtonState()
		{
			int i = 0;
			// The counter advances only for image buttons, so other controls in the parent do not
			// shift which element a button reads.
			foreach (var button in m_controlsParent.Controls)
			{
				var imageButton = button as MyGuiControlImageButton;
				if (imageButton != null)
				{
					imageButton.Checked = (DataSource != null && DataSource.GetData(i));
					i++;
				}
			}
		}
	}
}
