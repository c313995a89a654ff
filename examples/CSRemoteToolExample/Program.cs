// Example of CS_RemoteTool: writes a small table into a workbook through Microsoft Excel. It needs
// Windows with Excel installed; elsewhere it says so and exits 1.
using System;
using System.IO;
using CS_RemoteTool;

namespace CSRemoteToolExample
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: CSRemoteToolExample <workbook path>");
				return 2;
			}
			// Disposing the wrapper at the end of this block also covers the early returns below.
			using (ExcelMyWrapClass excel = new ExcelMyWrapClass())
			{
				decimal version;
				// A NotImplementedException from the version check is taken as a runtime without
				// COM and, like a missing Excel, exits with 1.
				try
				{
					version = excel.CheckExcelVersion();
				}
				catch (NotImplementedException)
				{
					Console.WriteLine("This runtime has no COM, so Excel cannot be driven here.");
					return 1;
				}
				// A negative version means Excel is not installed.
				if (version < 0)
				{
					Console.WriteLine("Excel is not installed.");
					return 1;
				}
				Console.WriteLine("CheckExcelVersion: " + version);

				// The same absolute path is used both to create and to save the workbook.
				string path = Path.GetFullPath(args[0]);
				Console.WriteLine("CreateMyExcel: " + excel.CreateMyExcel(path, false, true));
				Console.WriteLine("ChangeSelectSheet: " + excel.ChangeSelectSheet(1, "Results"));
				// Four rows by two columns fill the range 1,1 to 4,2. The title's empty second
				// cell is merged into it next.
				object[,] table = new object[4, 2] { { "Results", "" }, { "Name", "Value" }, { "VOLT", 1.5 }, { "FREQ", 1000 } };
				Console.WriteLine("SetCellData: " + excel.SetCellData(1, 1, 4, 2, table));
				Console.WriteLine("SetMergeCells: " + excel.SetMergeCells(1, 1, 1, 2, true));
				Console.WriteLine("KeepSelectedSheet: " + excel.KeepSelectedSheet());
				// FREQ is in column A, row 4, of the table just written.
				Console.WriteLine("SearchCell_atColumn: " + excel.SearchCell_atColumn("A", "FREQ"));
				int row, col;
				object value;
				Int32 ret = excel.GetSelectionCell(out row, out col, out value);
				Console.WriteLine("GetSelectionCell: " + ret + ", row " + row + ", column " + col + ", value " + value);
				excel.ReleaseSelectedSheet();
				Console.WriteLine("SaveAsMyExcel: " + excel.SaveAsMyExcel(path));
				Console.WriteLine("DisposeMyExcel: " + excel.DisposeMyExcel());
			}
			return 0;
		}
	}
}
