/*
 * Auto-sizes DataGrid columns by invoking the grid's non-public ColAutoResize(int) through
 * reflection, and can cap each column of a table style at a given maximum width.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.Controller.Helper
{
	public abstract class CLDataGridHelper
	{
		public static void ColAutoResize(DataGrid grid, int col)
		{
			grid.GetType().GetMethod("ColAutoResize", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, new Type[] { typeof(int) }, null).
				Invoke(grid, new object[] {col});
		}

		public static void ColAutoResize(DataGridTableStyle tableStyle, int[] maxColumnWidths)
		{
			for (int colIdx = 0; colIdx < tableStyle.GridColumnStyles.Count; colIdx++)
			{
				// A null or short maxColumnWidths yields int.MaxValue, so Math.Min keeps the
				// auto-sized width unchanged.
				int maxWidth = (maxColumnWidths != null && maxColumnWidths.Length > colIdx) ? maxColumnWidths[colIdx] : int.MaxValue;
				ColAutoResize(tableStyle.DataGrid, colIdx);
				tableStyle.GridColumnStyles[colIdx].Width = Math.Min(tableStyle.GridColumnStyles[colIdx].Width, maxWidth);
			}
		}
	}
}
