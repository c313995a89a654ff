using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;

namespace CS_RemoteTool
{
	/// <summary>
	/// Wrapper class for Excel Automation
	/// </summary>
	/// <remarks>Late Binding.</remarks>
    public class ExcelMyWrapClass : IDisposable
	{
		/// <summary>Excel Application</summary>
		private object objMyExlApp;
		/// <summary>Workbooks</summary>
		private object objMyBooks;
		/// <summary>Workbook</summary>
		private object objMyBook;
		/// <summary>Worksheets</summary>
		private object objMySheets;
		/// <summary>Worksheet</summary>
		private object objMySheet;
		/// <summary>Flag:Excel Application is already existed</summary>
		public bool ExcelAppExist;
		/// <summary>Max row count</summary>
		/// <remarks>Variable only for Currently Selected Sheet.</remarks>
		private int MaxRowCount;

		/// <summary>
		/// Constructor
		/// </summary>
		public ExcelMyWrapClass()
		{
			objMyBook = null;
			objMyBooks = null;
			objMyExlApp = null;
			objMySheet = null;
			objMySheets = null;
		}
		/// <summary>
		/// Dispose
		/// </summary>
		/// <remarks>Implementation for IDisposable interface</remarks>
		public void Dispose()
		{
			this.DisposeMyExcel();
			// Cleanup has already run, so the finalizer is not needed.
			System.GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Destructor
		/// </summary>
		~ExcelMyWrapClass()
		{
			try
			{
				Dispose();
			}
			catch
			{
				// Excel may already be closed; an exception must not leave the finalizer thread.
			}
		}

		/// <summary>
		/// Checking Excel version
		/// </summary>
		/// <returns>Version number</returns>
		public decimal CheckExcelVersion()
		{
			decimal ret;
			// Acquisition and generation of COM object - 1 (by Program ID)
			Type t = Type.GetTypeFromProgID("Excel.Application");
			if (t == null)
			{
				return -1.0M;
			}

			object obj = Activator.CreateInstance(t);
			if (obj == null)
			{
				ret = -1.0M;
			}
			else
			{
				// The Version property is a string such as "16.0", which parses to 16.0 in any
				// locale. A missing Excel registration returns -1 above.
				ret = Decimal.Parse(obj.GetType().InvokeMember(
					"Version",
					BindingFlags.GetProperty,
					null, obj, null).ToString(), System.Globalization.CultureInfo.InvariantCulture);
			}
			Marshal.ReleaseComObject(obj); // Explicit release of COM object
			return ret;
		}

		/// <summary>
		/// Creating "Excel.Application" and "Excel.Sheet"
		/// </summary>
		/// <param name="filename">File name[absolute path] to create</param>
		/// <param name="visible">
		///		true:Execute Excel with visible
		///		false:Execute Excel without visible
		/// </param>
		/// <param name="newcreate">
		///		true:when filename is exist,overwrite and select Sheet1.
		///			 when filename is not exist,create new file.
		///		false:when filename is exist,open this file and select Sheet1.
		///			  when filename is not exist,occur error.
		/// </param>
		/// <returns>
		///		-1:Excel is not installed.
		///		 0:Normal
		///		 1:Workbook is already open.
		/// </returns>
		/// <remarks>
		///		You may not be able to run Excel application if annoying behind
		///		process is running.
		/// </remarks>
		public Int32 CreateMyExcel(string filename, bool visible, bool newcreate)
		{
			Int32 ret = 0;

			// About require processing
			// Regardless of whether a file exists and another book is open,
            // when other book is already opened, It can be used by that book.
			Int32 iret = CheckExistTargetBook();
			// 0 means the kept workbook still answers, so the existing objects are reused and
			// nothing is opened.
			if (iret == 0)
			{
				return 1;
			}
			else if (iret < 0)
			{
				// -1 means the workbook reference is dead, so every stale reference is released
				// before a new one is built.
				DisposeMyExcel();
			}

			// Get Excel Application if isPresent & create if is not present
			Type t = Type.GetTypeFromProgID("Excel.Application");
			if (t == null)
			{
				return -1;
			}
			// At most two attempts. If reading Workbooks fails on the attached or new instance,
			// the outer catch releases it and the second pass attaches again or starts a new one.
			for (int i = 0; i < 2; i++)
			{
				try
				{
					// Attaches to an Excel that is already running. ExcelAppExist records this so
					// QuitExcelApp leaves a user's own Excel open and only quits an instance this
					// class started.
					objMyExlApp = Marshal.GetActiveObject("Excel.Application");
					ExcelAppExist = true;
				}
				catch
				{
					objMyExlApp = Activator.CreateInstance(t);
					ExcelAppExist = false;
				}
				try
				{
					objMyBooks = objMyExlApp.GetType().InvokeMember(
						"Workbooks",
						BindingFlags.GetProperty,
						null, objMyExlApp, null);

					try
					{
						if (newcreate)
						{
							// This step in order to solve the problem below:
							// if opened a file when Excel was open, Excel will be locked ( by Microsoft )
							//
							if (File.Exists(filename))
							{
								objMyBook = objMyBooks.GetType().InvokeMember(
									"Open",
									BindingFlags.InvokeMethod,
									null, objMyBooks, new object[1] { filename });
							}
							else
							{
								objMyBook = objMyBooks.GetType().InvokeMember(
									"Add",
									BindingFlags.InvokeMethod,
									null, objMyBooks, null);
							}
							objMySheets = objMyBook.GetType().InvokeMember(
								"Worksheets",
								BindingFlags.GetProperty,
								null, objMyBook, null);

							// Clear all sheets
							ClearAllSheets();
						}
						else
						{
							objMyBook = objMyBooks.GetType().InvokeMember(
								"Open",
								BindingFlags.InvokeMethod,
								null, objMyBooks, new object[1] { filename });
							objMySheets = objMyBook.GetType().InvokeMember(
								"Worksheets",
								BindingFlags.GetProperty,
								null, objMyBook, null);
						}

						// Leaves the retry loop once the workbook and its Worksheets are both
						// held, as a success even after a failed first pass.
						ret = 0;
						break;
					}
					catch
					{
						// Only Workbooks is released here; objMyExlApp stays held and is freed by
						// DisposeMyExcel.
						Marshal.FinalReleaseComObject(objMyBooks); // Explicit release of COM object
						objMyBooks = null;
						ret = -1;
					}
				}
				catch (Exception)
				{
					Marshal.FinalReleaseComObject(objMyExlApp); // Explicit release of COM object
					objMyExlApp = null;
					if (i == 0)
					{
						continue;
					}
					ret = -1;
				}
			}
			return ret;
		}
		/// <summary>
		/// Clear all cells of all Worksheets
		/// </summary>
		private void ClearAllSheets()
		{
			object objSheet = null;
			object objCells = null;

			int count = (int)objMySheets.GetType().InvokeMember(
					"Count", BindingFlags.GetProperty,
					null, objMySheets, null);

			for (int i = 1; i <= count; ++i)
			{
				objSheet = objMySheets.GetType().InvokeMember(
					"item", BindingFlags.GetProperty,
					null, objMySheets, new object[1] { i });
				objCells = objSheet.GetType().InvokeMember(
					"Cells", BindingFlags.GetProperty,
					null, objSheet, null);
				objCells.GetType().InvokeMember(
					"Clear", BindingFlags.GetProperty,
					null, objCells, null);

				Marshal.ReleaseComObject(objCells);
				objCells = null;
				Marshal.ReleaseComObject(objSheet);
				objSheet = null;
			}
		}
		/// <summary>
		/// Check the existence of Workbook
		/// </summary>
		/// <returns>
		///		-1:Target Excel "Excel.Application" has been already destroyed.
		///		 0:Excel"Excel.Application" has been already exist.
		///		 1:Excel"Excel.Application" has not been already exist and didn't try to destroy.
		/// </returns>
		private Int32 CheckExistTargetBook()
		{
			Int32 ret = 0;

			if (objMyBook == null)
			{
				//Excel "Excel.Application" did't try to destroy
				return 1;
			}

			// The Worksheets call is only a probe: if it throws, the workbook's COM object is
			// already gone.
			object objSheetSheet = null;
			try
			{
				// Get Worksheets to confirm the status of from Workbooks
				objSheetSheet = objMyBook.GetType().InvokeMember(
							"Worksheets", BindingFlags.GetProperty,
							null, objMyBook, null);
			}
			catch
			{
				// COM object had been destroyed already.
				ret = -1;
			}
			finally
			{
				if (objSheetSheet != null)
				{
					// Releases the probe object so it adds no reference to the workbook.
					Marshal.FinalReleaseComObject(objSheetSheet);
					objSheetSheet = null;
				}
			}
			return ret;
		}

		/// <summary>
		/// Keep currently sheet as an target
		/// </summary>
		/// <returns>
		///		-2:Could not get sheet from Workbook
		///		-1:Error
		///		 0:Completed
		/// </returns>
		public Int32 KeepSelectedSheet()
		{
			object objUsedRange = null;
			object objRows = null;
			Int32 ret = 0;

			// release
			if (objMySheet != null)
			{
				Marshal.ReleaseComObject(objMySheet); // Explicit release of COM object
				objMySheet = null;
			}

			try
			{
				// Get currently sheet
				objMySheet = objMyExlApp.GetType().InvokeMember(
						"ActiveSheet",
						BindingFlags.GetProperty,
						null, objMyExlApp, null);
				if (objMySheet == null)
				{
					// -2 means no sheet is active, for example when no workbook is open in the
					// application.
					return -2;
				}

				try
				{
					// Get rang contains data
					objUsedRange = objMySheet.GetType().InvokeMember(
							"UsedRange",
							BindingFlags.GetProperty,
							null, objMySheet, null);
					try
					{
						// Check row count
						objRows = objUsedRange.GetType().InvokeMember(
									"Rows",
									BindingFlags.GetProperty,
									null, objUsedRange, null);
						// UsedRange can begin below row 1, so its first row plus its row count less
						// one is its last row, the last row SearchCell_atColumn searches.
                        MaxRowCount = (int)objRows.GetType().InvokeMember(
									"Count",
									BindingFlags.GetProperty,
									null, objRows, null);
						MaxRowCount += (int)objUsedRange.GetType().InvokeMember(
									"Row",
									BindingFlags.GetProperty,
									null, objUsedRange, null) - 1;
					}
					catch
					{
						ret = -1;
					}
					finally
					{
						// UsedRange -> Rows
						if (objRows != null)
						{
							// Released before UsedRange, inner object first.
							Marshal.FinalReleaseComObject(objRows);
							objRows = null;
						}
					}
				}
				catch
				{
					ret = -1;
				}
				finally
				{
					if (objUsedRange != null)
					{
						Marshal.FinalReleaseComObject(objUsedRange);
						objUsedRange = null;
					}
				}

			}
			catch
			{
				ret = -2;
			}
			return ret;
		}
		/// <summary>
		/// release "KeepSelectedSheet"
		/// </summary>
		public void ReleaseSelectedSheet()
		{
			// release
			if (objMySheet != null)
			{
				Marshal.ReleaseComObject(objMySheet); // Explicit release of COM object
				objMySheet = null;
				this.MaxRowCount = 0;
			}
		}

		/// <summary>
		/// Search cell with value
		/// </summary>
		/// <param name="col_str">Target column name,ex"A","B"...</param>
		/// <param name="value">Search word</param>
		/// <returns>
		///		-1:Error
		///		 0:Fail
		///		 1:Success
		/// </returns>
		public Int32 SearchCell_atColumn(string col_str, object value)
		{
			int ret = 0;
			object objRange = null;
			object objSearch = null;
			string first = col_str + "1";
			// Relies on KeepSelectedSheet having set MaxRowCount. ReleaseSelectedSheet resets it
			// to 0. With used rows ending at row 40 and column "B" the range is "B1" to "B40".
			string last = col_str + MaxRowCount.ToString();
			object[] parameters;
			try
			{
				objRange = objMySheet.GetType().InvokeMember(
									"Range",
									BindingFlags.GetProperty,
									null, objMySheet, new object[2] { first, last });
				try
				{
					parameters = new object[8];
					parameters[0] = value;
					for (int i = 1; i < 8; ++i)
					{
						parameters[i] = Type.Missing;
					}
					// Find's fourth argument is LookAt; 1 asks for a whole-cell match rather than
					// a partial one. The other optional arguments stay Type.Missing and use
					// Excel's defaults.
					parameters[3] = 1 /*xlWhole*/;
					objSearch = objRange.GetType().InvokeMember(
									"Find",
									BindingFlags.InvokeMethod,
									null, objRange,
									parameters);
					// Find returns null when nothing matches, and ret then stays 0.
					if (objSearch != null)
					{
						// Selecting the match makes it the ActiveCell read by GetSelectionCell.
						// Select returns a boolean, not a COM object, so nothing is released.
						objSearch.GetType().InvokeMember(
									"Select",
									BindingFlags.InvokeMethod,
									null, objSearch, null);
						ret = 1;
					}
				}
				catch
				{
					ret = -1;
				}
				finally
				{
					//UsedRange -> Find -> Select
					if (objSearch != null)
					{
						Marshal.ReleaseComObject(objSearch);
						objSearch = null;
					}
				}

			}
			catch
			{
				ret = -1;
			}
			finally
			{
				if (objRange != null)
				{
					Marshal.FinalReleaseComObject(objRange);
					objRange = null;
				}
			}
			return ret;
		}

		/// <summary>
		/// Get currently selected cell
		/// </summary>
		/// <param name="row_index">row index</param>
		/// <param name="col_index">colmun index</param>
		/// <param name="value">currently value</param>
		/// <returns>
		///		-1:Error
		///		 0:Normal
		/// </returns>
		public Int32 GetSelectionCell(out int row_index, out int col_index, out object value)
		{
			Int32 ret = 0;
			object objCellActive = null;

			row_index = 0;
			col_index = 0;
			value = null;

			try
			{
				objCellActive = objMyExlApp.GetType().InvokeMember(
								"ActiveCell",
								BindingFlags.GetProperty,
								null, objMyExlApp, null);

				object objRow = objCellActive.GetType().InvokeMember(
								"Row",
								BindingFlags.GetProperty,
								null, objCellActive, null);

				object objCol = objCellActive.GetType().InvokeMember(
								"Column",
								BindingFlags.GetProperty,
								null, objCellActive, null);

				// Value2 gives the raw cell value without Excel's Date and Currency types, so a
				// date comes back as a double.
				object obValue = objCellActive.GetType().InvokeMember(
								"Value2",
								BindingFlags.GetProperty,
								null, objCellActive, null);

				// Row and Column come back as boxed ints, so these unboxing casts match them. On
				// any failure the outs keep 0, 0 and null.
				row_index = (int)(objRow);
                col_index = (int)(objCol);
				value = obValue;
			}
			catch
			{
				ret = -1;
			}
			finally
			{
				if (objCellActive != null)
				{
					Marshal.FinalReleaseComObject(objCellActive);
					objCellActive = null;
				}
			}
			return ret;
		}

		/// <summary>
		/// convert to string from row_index,col_index
		/// </summary>
		/// <param name="row_index">row index</param>
		/// <param name="col_index">colmun index</param>
		/// <returns>
		///		ex) A1,B3,AA1...
		///		ERROR when the column index is out of the range(1~702)
		/// </returns>
		private string ConvertCellStr(int col_index, int row_index)
		{
			// col_index(1:"A" ... 26:"Z")
			int iCounter = (col_index - 1) / 26; // exceed "Z"
			int iCode1 = 0;
			if (iCounter > 0)
			{
				iCode1 = 65 + iCounter - 1; // upper limit 1
			}
			int iCode2 = 65 + (col_index - 1) % 26; // upper limit 2
			string str1 = "";
			if (iCode1 != 0)
			{
				str1 = ((char)iCode1).ToString();
			}
			str1 += ((char)iCode2).ToString();
			str1 += row_index.ToString();

			return str1;
		}

		/// <summary>
		/// Set data(2 dim array) to selected
		/// </summary>
		/// <param name="row_index">row index</param>
		/// <param name="col_index">colmun index</param>
		/// <param name="row_count">search count for vertical direction</param>
		/// <param name="col_count">search count for horizontal direction</param>
		/// <param name="value">set data,unnecessary cell is Empty</param>
		/// <returns>
		///		-1:Error
		///		 0:Normal
		/// </returns>
		public Int32 SetCellData(int row_index, int col_index, int row_count, int col_count, object[,] value)
		{
			int ret = 0;
			object objRange = null;
			object objValue2 = null;
			string[] strrc = new string[2];
			strrc[0] = this.ConvertCellStr(col_index, row_index);
			// The end cell is the start plus the counts minus one. Row 2, column 3, 4 rows and 2
			// columns give "C2" to "D5". The array should be row_count by col_count so it fills
			// the range exactly.
			strrc[1] = this.ConvertCellStr(col_index + col_count - 1, row_index + row_count - 1);

			try
			{
				objRange = objMySheet.GetType().InvokeMember(
								"Range",
								BindingFlags.GetProperty,
								null, objMySheet, new object[2] { strrc[0], strrc[1] });

				// Set data to Cell
				objValue2 = objRange.GetType().InvokeMember(
										"Value2",
										BindingFlags.SetProperty,
										null, objRange, new object[1] { value });
			}
			catch
			{
				ret = -1;
			}
			finally
			{
				// Setting a property normally returns nothing, so this usually stays null.
				if (objValue2 != null)
				{
					Marshal.FinalReleaseComObject(objValue2);
					objValue2 = null;
				}
				if (objRange != null)
				{
					Marshal.FinalReleaseComObject(objRange);
					objRange = null;
				}
			}
			return ret;
		}

		/// <summary>
		/// Overwrite to an existing file
		/// </summary>
		/// <returns>
		///		-1:Error
		///		 0:Normal
		/// </returns>
		public Int32 SaveMyExcel()
		{
			int ret = 0;
			if (objMyBook != null)
			{
				try
				{
					objMyBook.GetType().InvokeMember(
							"Save", BindingFlags.InvokeMethod,
							null, objMyBook, null);
				}
				catch
				{
					ret = -1;
				}
			}
			return ret;
		}
		/// <summary>
		/// Saved as a new file
		/// </summary>
		/// <param name="filename">New file name[absolute path]</param>
		/// <returns>
		///		-1:Error
		///		 0:Normal
		/// </returns>
		public Int32 SaveAsMyExcel(string filename)
		{
			int ret = 0;
			if (objMyBook != null)
			{
				try
				{
					objMyBook.GetType().InvokeMember(
							"SaveAs", BindingFlags.InvokeMethod,
							null, objMyBook, new object[1] { filename });
				}
				catch
				{
					return -1;
				}
			}
			return ret;
		}

		/// <summary>
		/// Replace Sheet
		/// </summary>
		/// <param name="index">Sheet index</param>
		/// <param name="sheet_name">Sheet name you want to change</param>
		/// <returns>
		///		-1:Fail
		///		 0:Success
		/// </returns>
		public Int32 ChangeSelectSheet(Int32 index, string sheet_name)
		{
			Int32 ret = 0;
			// release
			if (objMySheet != null)
			{
				Marshal.ReleaseComObject(objMySheet);
				objMySheet = null;
			}
			try
			{
				// Alerts are off so renaming or adding a sheet does not stop on a dialog; the
				// finally turns them back on even after a failure.
				SetDisplayAlerts(false);

				try
				{
					// Sheet indexes start at 1. An index past the last sheet throws, and the catch
					// below adds a sheet instead.
					objMySheet = objMySheets.GetType().InvokeMember(
							"item", BindingFlags.GetProperty,
							null, objMySheets, new object[1] { index });
				}
				catch
				{
					object objSheet = null;
					//creat new sheet (add after the last sheet)
					try
					{
						int count = (int)objMySheets.GetType().InvokeMember(
								"Count", BindingFlags.GetProperty,
								null, objMySheets, null);

						objSheet = objMySheets.GetType().InvokeMember(
							"item", BindingFlags.GetProperty,
							null, objMySheets, new object[1] { count });

						// Add takes Before, After, Count and Type. Passing only After with the
						// last sheet and Count 1 appends exactly one sheet at the end.
						objMySheet = objMySheets.GetType().InvokeMember(
							"Add", BindingFlags.InvokeMethod,
							null, objMySheets,
							new object[4] { Type.Missing, objSheet, 1, Type.Missing });
					}
					catch (Exception)
					{
						ret = -1;
					}
					finally
					{
						if (objSheet != null)
						{
							Marshal.ReleaseComObject(objSheet);
							objSheet = null;
						}
					}
				}
				if (ret == 0)
				{
					//Change sheet name
					if((string)objMySheet.GetType().InvokeMember("Name", BindingFlags.GetProperty,
						null, objMySheet, null) != sheet_name)
					objMySheet.GetType().InvokeMember("Name", BindingFlags.SetProperty,
						null, objMySheet, new object[1] { sheet_name });

					//Select target sheet
					objMySheet.GetType().InvokeMember(
							"Select", BindingFlags.InvokeMethod,
							null, objMySheet, new object[1] { true });
				}
			}
			catch
			{
				ret = -1;
			}
			finally
			{
				SetDisplayAlerts(true);
			}
			return ret;
		}
		/// <summary>
		/// Set merge state of target cells
		/// </summary>
		/// <param name="row_start">row start index</param>
		/// <param name="col_start">column start index</param>
		/// <param name="row_end">row end index</param>
		/// <param name="col_end">column end index</param>
		/// <param name="status">
		///		true:mergecells
		///		false:unmerge
		///	</param>
		/// <returns>
		///		-1:Fail
		///		 0:Success
		/// </returns>
		public Int32 SetMergeCells(Int32 row_start, Int32 col_start, Int32 row_end, Int32 col_end, bool status)
		{
			Int32 ret = 0;
			object objRange = null;

			string start_str = this.ConvertCellStr(col_start, row_start);
			string end_str = this.ConvertCellStr(col_end, row_end);

			object[] par = new object[2] { start_str, end_str };
			try
			{
				// Merging cells that already hold values makes Excel ask for confirmation; alerts
				// are off so that prompt does not block.
				this.SetDisplayAlerts(false);
				objRange = objMySheet.GetType().InvokeMember(
								"Range",
								BindingFlags.GetProperty,
								null, objMySheet, par);
				// The same call unmerges when status is false.
				objRange.GetType().InvokeMember(
								"MergeCells",
								BindingFlags.SetProperty,
								null, objRange, new object[1] { status });

			}
			catch
			{
				ret = -1;
			}
			finally
			{
				if (objRange != null)
				{
					Marshal.ReleaseComObject(objRange);
					objRange = null;
				}
				this.SetDisplayAlerts(true);
			}
			return ret;
		}

		/// <summary>
		/// End Excel
		/// </summary>
		public void QuitExcelApp()
		{
			// Quit only when this class started Excel; an instance found already running is left
			// open.
			if (ExcelAppExist == false)
			{
				objMyExlApp.GetType().InvokeMember(
							"Quit", BindingFlags.InvokeMethod, null, objMyExlApp, null);
			}
		}
		/// <summary>
		/// Set Alert's status
		/// </summary>
		/// <param name="status">Alert"true" or "false"</param>
		public void SetDisplayAlerts(bool status)
		{
			if (objMyExlApp != null)
			{
				objMyExlApp.GetType().InvokeMember(
						"DisplayAlerts",
						BindingFlags.SetProperty,
						null, objMyExlApp, new object[1] { status });
			}
		}

		/// <summary>
		/// Extinction of Excel
		/// </summary>
		/// <returns>Reference count</returns>
		public Int32 DisposeMyExcel()
		{
			Int32 ret = 0;
			// Alerts are off first so closing the workbook does not stop on a save prompt.
			this.SetDisplayAlerts(false);
			// References are released child first: sheet, sheets, workbook, workbooks, then the
			// application.
			if (objMySheet != null)
			{
				Marshal.FinalReleaseComObject(objMySheet); // Explicit release of COM object
				objMySheet = null;
			}
			if (objMySheets != null)
			{
				Marshal.FinalReleaseComObject(objMySheets);
				objMySheets = null;
			}
			if (objMyBook != null)
			{
				try
				{
					// Close runs without arguments and no save is attempted here. A workbook
					// already closed in Excel throws; it is still released, and so is the rest.
					objMyBook.GetType().InvokeMember(
						  "Close", BindingFlags.InvokeMethod, null, objMyBook, null);
				}
				catch
				{
				}
				finally
				{
					Marshal.FinalReleaseComObject(objMyBook); // Explicit release of COM object
					objMyBook = null;
				}
			}
			if (objMyBooks != null)
			{
				Marshal.FinalReleaseComObject(objMyBooks);
				objMyBooks = null;
			}
			if (objMyExlApp != null)
			{
				try
				{
					// Alerts are turned back on before Quit, so an attached instance keeps its
					// normal prompts.
					this.SetDisplayAlerts(true);
					this.QuitExcelApp();
				}
				finally
				{
					// FinalReleaseComObject returns the remaining reference count, and this method
					// returns it to the caller.
					ret = Marshal.FinalReleaseComObject(objMyExlApp); // Explicit release of COM object
					objMyExlApp = null;
				}
			}

			return ret;
		}


	} // end class ExcelMyWrapClass
} // end of namespace CS_RemoteTool
