/*
 * Checks that ExcelMyWrapClass answers each call below with an error code, not an exception, when
 * no workbook is open: -2 from KeepSelectedSheet, -1 from the rest with zero and null outputs, and
 * 0 from DisposeMyExcel.
 */
using System;
using CS_RemoteTool;
using Xunit;

namespace Tests
{
	public class ExcelMyWrapClassTests
	{
		[Fact]
		public void NoWorkbookGivesErrorCodes()
		{
			using (ExcelMyWrapClass excel = new ExcelMyWrapClass())
			{
				Assert.Equal(-2, excel.KeepSelectedSheet());
				Assert.Equal(-1, excel.SearchCell_atColumn("A", "x"));
				int row, col;
				object value;
				Assert.Equal(-1, excel.GetSelectionCell(out row, out col, out value));
				Assert.Equal(0, row);
				Assert.Equal(0, col);
				Assert.Null(value);
				Assert.Equal(-1, excel.SetCellData(1, 1, 1, 1, new object[1, 1] { { "x" } }));
				Assert.Equal(-1, excel.SetMergeCells(1, 1, 1, 2, true));
				Assert.Equal(-1, excel.ChangeSelectSheet(1, "Sheet1"));
				Assert.Equal(0, excel.DisposeMyExcel());
			}
		}
	}
}
