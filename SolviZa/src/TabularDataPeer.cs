using System.Collections.Generic;
using System.Linq;

namespace SolviZa
{
	/// <summary>A column of a table: cells of given heights with a margin between rows.</summary>
	public class TableColumn
	{
		private readonly List<uint> _cellHeights = new List<uint>();
		private readonly uint _width;
		private readonly uint _rowMargin;

		public TableColumn(uint width, uint rowMargin, IEnumerable<uint> cellHeights)
		{
			_width = width;
			_rowMargin = rowMargin;
			_cellHeights.AddRange(cellHeights);
		}

		public uint getWidth() { return _width; }
		public uint getRowMargin() { return _rowMargin; }
		public uint getRowCount() { return (uint)_cellHeights.Count; }
		public uint getCellHeight(int row) { return _cellHeights[row]; }

		/// <summary>The cells' heights plus the margins between them.</summary>
		public uint getHeight()
		{
			return (uint)_cellHeights.Sum(h => (long)h) + (_cellHeights.Count > 1 ? (uint)(_cellHeights.Count - 1) * _rowMargin : 0);
		}
	}

	/// <summary>A screen group laid out as columns with a margin between them.</summary>
	public class TabularDataPeer : ScreenGroup
	{
		private readonly List<TableColumn> _columns = new List<TableColumn>();
		private readonly uint _columnMargin;

		public TabularDataPeer(uint columnMargin)
		{
			_columnMargin = columnMargin;
		}

		public void addColumn(TableColumn column) { _columns.Add(column); }
		public TableColumn getColumn(int index) { return _columns[index]; }
		public uint getColumnCount() { return (uint)_columns.Count; }
		public uint getColumnMargin() { return _columnMargin; }

		/// <summary>The columns' widths plus the margins between them.</summary>
		public uint getWidth()
		{
			return (uint)_columns.Sum(c => (long)c.getWidth()) + (_columns.Count > 1 ? (uint)(_columns.Count - 1) * _columnMargin : 0);
		}
	}
}
