/*
 * Stacks panels of labels as grid rows inside a scrolling panel, a header first and then the data
 * rows, each _rowHeight high, with column widths given as fractions of the row width. Clicking a
 * selectable row toggles it through NavGrid.SetRowSelected, which clears the other rows first when
 * SingleSelection is on and then raises RowSelected. NavScrollButtons is a column of six equal
 * buttons that report which one was clicked, and NavScrollingGridDialog puts a single-selection
 * grid in a dialog's back panel, forwarding its calls and its selection event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Obdatra.UI;

namespace Torrimex.Obdatra.Common.UI
{
	public class GridRowSelectedEventArgs : EventArgs
	{
	}

	public delegate void GridRowClickedEventHandler(object sender, GridRowSelectedEventArgs e);

	/// <summary>
	/// A grid of text rows under a header row; each row has a code, and clicking a selectable row toggles its selection.
	/// </summary>
	public class NavGrid : Panel
	{
		private readonly List<GridRow> _rows = new List<GridRow>();
		private GridRow _header;
		private int _rowHeight = 28;
		/// <summary>
		/// Fractions of the row width, one per column; the default is a single full-width column.
		/// </summary>
		private float[] _widths = { 1F };

		internal bool SingleSelection;

		public NavGrid()
		{
			AutoScroll = true;
			BackColor = Color.Black;
		}

		public event GridRowClickedEventHandler RowSelected;

		public bool TruncateText { get; set; }

		public Color CellBackColorNonSelectable { get; set; } = Color.Black;

		public Color CellForeColorNonSelectable { get; set; } = Color.White;

		public Theme CurrentTheme { get; set; }

		internal int CurrentSelectedRowIndex
		{
			// Index of the first selected data row, or -1 when none is selected; the header is not
			// counted.
			get { return _rows.FindIndex(row => row.Selected); }
		}

		public void Initialise(int columns, int rowHeight, float[] widths)
		{
			// Only stored; rows already shown take the new height and widths at the next layout,
			// which happens on insertion or resize.
			_rowHeight = rowHeight;
			_widths = widths;
		}

		public void AddHeaderRow(string code, string[] texts)
		{
			// The header is kept apart from _rows, so row indexes used elsewhere start at the
			// first data row.
			_header = new GridRow(this, code, texts, false, Color.White, Color.DimGray);
			Controls.Add(_header);
			LayoutRows();
		}

		public void AddRow(string code, string[] texts, bool selectable, Color foreColor, Color backColor)
		{
			InsertRow(_rows.Count, new GridRow(this, code, texts, selectable, foreColor, backColor));
		}

		public void AddRowAt(string code, string[] texts, int index)
		{
			// Rows inserted here are not selectable and, with empty colors, take the grid's
			// non-selectable colors.
			InsertRow(index, new GridRow(this, code, texts, false, Color.Empty, Color.Empty));
		}

		/// <summary>
		/// The header row is left in place.
		/// </summary>
		public void DeleteAllRows()
		{
			foreach (GridRow row in _rows)
			{
				Controls.Remove(row);
				row.Dispose();
			}
			_rows.Clear();
		}

		public void ScrollToTop()
		{
			AutoScrollPosition = Point.Empty;
		}

		public string[] SelectedRowCodes()
		{
			// Row codes are the rows' Names, set from the code passed when each row was added.
			return _rows.FindAll(row => row.Selected).ConvertAll(row => row.Name).ToArray();
		}

		internal void SetRowSelected(int index, bool selected, bool raiseEvent)
		{
			// Only selecting clears the other rows; deselecting touches just the one row.
			if (SingleSelection && selected)
			{
				_rows.ForEach(row => row.Selected = false);
			}
			_rows[index].Selected = selected;
			// Programmatic selection can stay silent by passing false; clicks always pass true.
			if (raiseEvent && RowSelected != null)
			{
				RowSelected(this, new GridRowSelectedEventArgs());
			}
		}

		internal void SetCellText(int row, int column, string text)
		{
			// Row indexes outside the data rows are ignored; the column indexes that row's labels
			// in column order.
			if (row >= 0 && row < _rows.Count)
			{
				_rows[row].Controls[column].Text = text;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			LayoutRows();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DeleteAllRows();
			}
			base.Dispose(disposing);
		}

		private void InsertRow(int index, GridRow row)
		{
			_rows.Insert(index, row);
			Controls.Add(row);
			LayoutRows();
		}

		private void LayoutRows()
		{
			// AutoScrollPosition.Y is zero or negative, so rows are placed relative to the
			// scrolled content; scrolled down 56 pixels with 28-pixel rows, the header sits at -56
			// and the first data row at -28.
			int top = AutoScrollPosition.Y;
			if (_header != null)
			{
				_header.Place(top, _rowHeight, _widths);
				top += _rowHeight;
			}
			foreach (GridRow row in _rows)
			{
				row.Place(top, _rowHeight, _widths);
				top += _rowHeight;
			}
		}

		/// <summary>
		/// A row: a label for each column.
		/// </summary>
		private class GridRow : Panel
		{
			private readonly NavGrid _grid;
			private readonly bool _selectable;
			private readonly Color _backColor;
			private bool _selected;

			public GridRow(NavGrid grid, string code, string[] texts, bool selectable, Color foreColor, Color backColor)
			{
				_grid = grid;
				_selectable = selectable;
				Name = code;
				// An explicit color wins; otherwise selectable rows are white on black and others
				// take the grid's non-selectable colors. These, like TruncateText, are read once
				// here, so later changes on the grid leave existing rows as they are.
				_backColor = backColor != Color.Empty ? backColor : selectable ? Color.Black : grid.CellBackColorNonSelectable;
				ForeColor = foreColor != Color.Empty ? foreColor : selectable ? Color.White : grid.CellForeColorNonSelectable;
				BackColor = _backColor;
				// A row gets a label only for columns that have both a text and a width, so extra
				// texts are dropped.
				for (int column = 0; column < Math.Min(texts.Length, grid._widths.Length); column++)
				{
					Label cell = new Label();
					cell.Text = texts[column];
					cell.AutoEllipsis = grid.TruncateText;
					// Clicks on a label are passed to the row, so clicking anywhere on a row
					// toggles it.
					cell.Click += delegate { OnClick(EventArgs.Empty); };
					Controls.Add(cell);
				}
			}

			public bool Selected
			{
				get { return _selected; }
				set
				{
					_selected = value;
					// Selection shows as SteelBlue; deselecting restores the color chosen at
					// construction.
					BackColor = value ? Color.SteelBlue : _backColor;
				}
			}

			public void Place(int top, int height, float[] widths)
			{
				SetBounds(0, top, _grid.ClientSize.Width, height);
				int left = 0;
				for (int column = 0; column < Controls.Count; column++)
				{
					// Each width is truncated to whole pixels; widths 0.3 and 0.7 on a 500-pixel
					// row give 150 and 350.
					int width = (int)(widths[column] * Width);
					Controls[column].SetBounds(left, 0, width, height);
					left += width;
				}
			}

			protected override void OnClick(EventArgs e)
			{
				base.OnClick(e);
				if (_selectable)
				{
					// Toggles this row; its index is looked up on each click because AddRowAt can
					// insert rows before it.
					_grid.SetRowSelected(_grid._rows.IndexOf(this), !_selected, true);
				}
			}
		}
	}

	public enum NavScrollButton
	{
		First,
		PageUp,
		ScrollUp,
		ScrollDown,
		PageDown,
		Last
	}

	public class NavScrollButtonClickedEventArgs : EventArgs
	{
		public NavScrollButtonClickedEventArgs(NavScrollButton button)
		{
			Button = button;
		}

		public NavScrollButton Button { get; private set; }
	}

	public delegate void NavScrollButtonClickedDelegate(object sender, NavScrollButtonClickedEventArgs e);

	/// <summary>
	/// The column of scroll and paging buttons beside a grid.
	/// </summary>
	public class NavScrollButtons : UserControl
	{
		public NavScrollButtons()
		{
			// Indexed by the enum's value, so this order must follow the enum's declaration order.
			string[] texts = { "Top", "Page Up", "Up", "Down", "Page Down", "End" };
			foreach (NavScrollButton scrollButton in Enum.GetValues(typeof(NavScrollButton)))
			{
				// Each handler captures its own button value.
				NavScrollButton clicked = scrollButton;
				Button button = new Button();
				button.Name = scrollButton.ToString();
				button.Text = texts[(int)scrollButton];
				button.BackColor = Color.White;
				button.Click += delegate
				{
					if (ButtonClicked != null)
					{
						ButtonClicked(this, new NavScrollButtonClickedEventArgs(clicked));
					}
				};
				Controls.Add(button);
			}
		}

		public event NavScrollButtonClickedDelegate ButtonClicked;

		public Theme CurrentTheme { get; set; }

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			for (int index = 0; index < Controls.Count; index++)
			{
				// The height is shared equally; 300 pixels over six buttons gives rows of 50 at 0,
				// 50, 100 and so on.
				Controls[index].SetBounds(0, index * Height / Controls.Count, Width, Height / Controls.Count);
			}
		}
	}

	/// <summary>
	/// A dialog holding a grid of rows, one of which is selected at a time.
	/// </summary>
	public class NavScrollingGridDialog : NavDialog
	{
		private readonly NavGrid _grid = new NavGrid();

		public NavScrollingGridDialog(string key) : base(key)
		{
			// Only one row is selected at a time in this dialog.
			_grid.SingleSelection = true;
			_grid.Dock = DockStyle.Fill;
			// Re-raised with the dialog as the sender.
			_grid.RowSelected += delegate(object sender, GridRowSelectedEventArgs e)
			{
				if (GridRowSelected != null)
				{
					GridRowSelected(this, e);
				}
			};
			_backPanel.Controls.Add(_grid);
		}

		public event GridRowClickedEventHandler GridRowSelected;

		public int GridCurrentSelectedRowIndex
		{
			get { return _grid.CurrentSelectedRowIndex; }
		}

		public void GridInitialise(int columns, int rowHeight, float[] widths)
		{
			_grid.Initialise(columns, rowHeight, widths);
		}

		public void GridAddRow(string code, string[] texts)
		{
			// Rows added through the dialog are always selectable, white on black.
			_grid.AddRow(code, texts, true, Color.Empty, Color.Empty);
		}

		public void GridDeleteAllRows()
		{
			_grid.DeleteAllRows();
		}

		public void GridScrollToTop()
		{
			_grid.ScrollToTop();
		}

		public string[] GridSelectedRowCodes()
		{
			return _grid.SelectedRowCodes();
		}

		public void SetRowSelected(int index, bool selected, bool raiseEvent)
		{
			_grid.SetRowSelected(index, selected, raiseEvent);
		}

		public void GridSetCellText(int row, int column, string text)
		{
			_grid.SetCellText(row, column, text);
		}
	}
}
