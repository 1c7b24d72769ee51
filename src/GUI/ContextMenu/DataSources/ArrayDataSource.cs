/*
 * Context-menu data source shapes: indexed arrays, grids that add a nullable selected index,
 * single values, and list boxes that fill caller lists with items and selection flags.
 */
using System.Collections.Generic;
using Medieval.GUI.ContextMenu;
using VRage;
using VRage.Utils;

namespace Medieval.GUI.ContextMenu.DataSources;

public interface IMyArrayDataSource<T> : IMyContextMenuDataSource
{
    int Length { get; }
    T GetData(int index);
    void SetData(int index, T value);
}

public interface IMyGridDataSource<T> : IMyArrayDataSource<T>, IMyContextMenuDataSource
{
    int? SelectedIndex { get; set; }
}

public interface IMySingleValueDataSource<T> : IMyContextMenuDataSource
{
    T GetData();
    void SetData(T value);
}

public interface IMyListboxDataSource : IMyContextMenuDataSource
{
    /// <summary>
    /// Fills the caller's list; each item pairs a string id with a string.
    /// </summary>
    void GetItems(List<MyTuple<MyStringId, string>> output);

    void GetItemSelection(List<bool> output);
    void SetItemSelection(List<bool> input);
}
