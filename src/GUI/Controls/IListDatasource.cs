/*
 * Supplies a list control with an item count and a control for each index.
 */
using Sandbox.Graphics.GUI;

namespace Medieval.GUI.Controls
{
    public interface IListDatasource
    {
        int NumberOfItems { get; }
        MyGuiControlBase GetControlForIndex(MyList list, int index);

    }
}
