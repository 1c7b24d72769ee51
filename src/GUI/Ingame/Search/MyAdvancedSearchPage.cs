/*
 * Lists the search prefixes the parent index page supports, one table row per prefix character
 * with its display name, and puts the description in a tooltip. The rows are built once in the
 * constructor from the parent's search conditions, after a fixed separator row, and the base table
 * pages through them by index. Double-clicking a row writes that row's prefix into the parent's
 * search text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sandbox.Graphics.GUI;
using Medieval.GUI.Ingame.Common;
using Sandbox.Gui.Styles;
using VRage;
using VRage.Utils;
using VRage.Library.Utils;
using VRageMath;
using Medieval.GameSystems.Search;

namespace Medieval.GUI.Ingame.Search
{
	public class MyAdvancedSearchPage : MyBookTablePage
	{
		private MySearchIndexPage m_parent;
		private List<MyTuple<char, string, string>> m_data = new List<MyTuple<char, string, string>>();

		public MyAdvancedSearchPage(MySearchIndexPage parent) : base(2, true)
		{
			m_parent = parent;
			SetTitle(MyTexts.GetString(MyMedievalTexts.ScreenSearch_Tab_Advanced));

			// Two columns: a narrow one for the single prefix character and a wide one for the
			// name. The widths add up to 1.
			Table.SetCustomColumnWidths(new float[] { 0.18f, 0.82f });
			Table.SetColumnName(0, MyTexts.Get(MyMedievalTexts.ScreenSearch_Advanced_PrefixColumnName));
			Table.SetColumnName(1, MyTexts.Get(MyMedievalTexts.ScreenSearch_Advanced_DescriptionColumnName));

			Table.ApplyStyle(MyStringId.GetOrCompute("FactionTable"));
			// The separator row uses a space as its prefix, so a double-click on it clears the
			// search text instead of inserting a prefix.
			MyTuple<char, string, string> separatorRow = new MyTuple<char, string, string>(' ',
				MyTexts.GetString(MyMedievalTexts.DisplayName_Search_SplitString),
				MyTexts.GetString(MyMedievalTexts.Description_Search_SplitString));

			m_data.Add(separatorRow);
			if (m_parent != null && m_parent.Search != null)
			{
				foreach (var condition in m_parent.Search.SearchConditions)
				{
					// The description is used as a format string with the prefix character as
					// argument 0, so a "{0}" in the text is shown as the key itself.
					m_data.Add(new MyTuple<char, string, string>(condition.Key, condition.Value.DisplayName, String.Format(condition.Value.Description, condition.Key)));
				}
			}
		}

		public override IReadOnlyList<MyBookmark> GetBookmarks()
		{
			return null;
		}

		protected override int GetNumberOfRows()
		{
			return m_data.Count;
		}

		protected override MyGuiControlTable.Row GetRowAtIndex(int index)
		{
			// The index must be below GetNumberOfRows, which is the size of m_data.
			MyTuple<char, string, string> searchEntry = m_data[index];
			MyGuiControlTable.Row row = new MyGuiControlTable.Row(null);
			row.AddCell(new MyGuiControlTable.Cell(searchEntry.Item1.ToString(), null, null, null, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP, null));
			row.AddCell(new MyGuiControlTable.Cell(searchEntry.Item2, new MyTooltip(searchEntry.Item3, null), MySearchIndexPage.DEFAULT_TEXT_COLOR, null, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP, null));
			return row;
		}

		protected override void OnTableItemDoubleClicked(MyGuiControlTable table, MyGuiControlTable.EventArgs args)
		{
			// Only the primary-click action reacts. Without a parent there is no search box to
			// write to.
			if (m_parent == null || args.Action != MyGuiConstants.ACTION_PRIMARY_CLICK)
				return;

			MyGuiControlTable.Row row = table.GetRow(args.RowIndex);

			if (row == null)
				return;

			MyGuiControlTable.Cell cell = row.GetCell(0);

			if (cell == null)
				return;

			var prefix = cell.Text != null ? cell.Text.ToString() : string.Empty;
			// A whitespace prefix, as on the separator row, becomes an empty search string.
			if (!string.IsNullOrWhiteSpace(prefix))
			{
				m_parent.SetSearchText(prefix);
			}
			else
			{
				m_parent.SetSearchText(string.Empty);
			}
		}
	}
}
