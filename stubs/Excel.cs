// Stand-in for Excel and its interop assemblies (Microsoft.Office.Interop.Excel and
// Microsoft.Office.Core): the interfaces the add-in uses and a small in-memory Excel behind them,
// with one workbook of worksheets and chart sheets, whose cells hold numbers (doubles) and texts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID
    {
        msoLanguageIDInstall = 1,
        msoLanguageIDUI = 2
    }

    public interface LanguageSettings
    {
        int get_LanguageID(MsoAppLanguageID Id);
    }

    public class LanguageSettingsClass : LanguageSettings
    {
        /// <summary>
        /// Both IDs start at a fixed value whatever is installed, unlike Excel, which reports the
        /// languages actually installed and in use.
        /// </summary>
        public int InstallLanguageID = 1033;
        public int UILanguageID = 1033;

        public int get_LanguageID(MsoAppLanguageID Id)
        {
            return Id == MsoAppLanguageID.msoLanguageIDInstall ? InstallLanguageID : UILanguageID;
        }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle
    {
        xlA1 = 1,
        xlR1C1 = -4150
    }

    public interface Window
    {
    }

    public interface Workbook
    {
        string Name { get; }
    }

    public interface _Worksheet
    {
        string Name { get; }
        Range UsedRange { get; }
    }

    public interface Worksheet : _Worksheet
    {
    }

    public interface Areas
    {
        int Count { get; }
        Range this[int Index] { get; }
    }

    public interface Range
    {
        Areas Areas { get; }
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        int Count { get; }
        object Value2 { get; set; }
        Worksheet Worksheet { get; }
        object this[object RowIndex, object ColumnIndex] { get; }
        string get_AddressLocal(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo);
        object Select();
    }

    /// <summary>Excel's Workbooks collection, a COM object of its own.</summary>
    [ComImport, Guid("3C2B0E44-6F0A-4B2E-9A51-0D4C7E3A1F10"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Workbooks
    {
        int Count { get; }
    }

    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetDeactivateEventHandler(object Sh);
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_WindowDeactivateEventHandler(Workbook Wb, Window Wn);

    public interface AppEvents_Event
    {
        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        event AppEvents_SheetActivateEventHandler SheetActivate;
        event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        event AppEvents_WindowActivateEventHandler WindowActivate;
        event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
    }

    public interface _Application
    {
        Workbooks Workbooks { get; }
        object ActiveSheet { get; }
        object Selection { get; }
        Range ActiveCell { get; }
        string Version { get; }
        bool UserControl { get; }
        bool Interactive { get; set; }
        XlReferenceStyle ReferenceStyle { get; }
        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }
        Range Intersect(Range Arg1, Range Arg2);
    }

    public interface Application : _Application, AppEvents_Event
    {
    }

    /// <summary>The in-memory Excel: it starts with Book1 holding Sheet1.</summary>
    public class ApplicationClass : Application
    {
        internal readonly List<WorkbookClass> workbooks = new List<WorkbookClass>();
        internal object selection;

        public ApplicationClass()
        {
            // A fixed version string; Excel reports the version that is running.
            Version = "14.0";
            UserControl = true;
            Interactive = true;
            ReferenceStyle = XlReferenceStyle.xlA1;
            LanguageSettings = new Microsoft.Office.Core.LanguageSettingsClass();
            workbooks.Add(new WorkbookClass(this, "Book1"));
        }

        public string Version { get; set; }
        public bool UserControl { get; set; }
        public bool Interactive { get; set; }
        public XlReferenceStyle ReferenceStyle { get; set; }
        public Microsoft.Office.Core.LanguageSettings LanguageSettings { get; private set; }

        public WorkbookClass ActiveWorkbook
        {
            // The workbook opened last counts as active, and no earlier one can be brought back;
            // in Excel the active workbook follows whichever window the user activates.
            get { return workbooks.Count > 0 ? workbooks[workbooks.Count - 1] : null; }
        }

        /// <summary>Opens a new workbook, whose window activates.</summary>
        public WorkbookClass AddWorkbook(string AName)
        {
            WorkbookClass workbook = new WorkbookClass(this, AName);
            workbooks.Add(workbook);
            // Only WindowActivate is raised; Excel also raises WindowDeactivate for the window
            // that loses focus and NewWorkbook for the new book.
            if (WindowActivate != null)
                WindowActivate(workbook, workbook);
            return workbook;
        }

        public object ActiveSheet
        {
            get { return ActiveWorkbook != null ? ActiveWorkbook.activeSheet : null; }
        }

        public object Selection
        {
            get { return selection; }
        }

        public Range ActiveCell
        {
            // Always the top-left cell of the selection's first area; in Excel the active cell can
            // be any cell inside the selection.
            get { return selection is RangeClass ? (Range)((RangeClass)selection)[1, 1] : null; }
        }

        public Range Intersect(Range Arg1, Range Arg2)
        {
            RangeClass first = (RangeClass)Arg1, second = (RangeClass)Arg2;
            List<int[]> areas = new List<int[]>();
            foreach (int[] a in first.areas)
            {
                foreach (int[] b in second.areas)
                {
                    int[] area = { Math.Max(a[0], b[0]), Math.Max(a[1], b[1]), Math.Min(a[2], b[2]), Math.Min(a[3], b[3]) };
                    // Only the corners are compared, so a second range on another sheet is not
                    // rejected, unlike Excel, which raises an error for ranges on different
                    // sheets.
                    if (area[0] <= area[2] && area[1] <= area[3])
                        areas.Add(area);
                }
            }
            return areas.Count > 0 ? new RangeClass(first.sheet, areas, 'c') : null;
        }

        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        public event AppEvents_WindowActivateEventHandler WindowActivate;
        public event AppEvents_WindowDeactivateEventHandler WindowDeactivate;

        internal void RaiseSelectionChange(object sheet, RangeClass range)
        {
            selection = range;
            if (SheetSelectionChange != null)
                SheetSelectionChange(sheet, range);
        }

        internal void RaiseSheetChange(object oldSheet, object newSheet)
        {
            if (SheetDeactivate != null)
                SheetDeactivate(oldSheet);
            selection = newSheet is WorksheetClass ? ((WorksheetClass)newSheet).selection : newSheet;
            if (SheetActivate != null)
                SheetActivate(newSheet);
        }

        internal void RaiseWindowDeactivate(WorkbookClass workbook)
        {
            selection = null;
            if (WindowDeactivate != null)
                WindowDeactivate(workbook, workbook);
        }

        #region Workbooks as a COM object

        private delegate int QueryInterfaceMethod(IntPtr self, ref Guid iid, out IntPtr result);
        private delegate int ReferenceMethod(IntPtr self);
        private delegate int GetCountMethod(IntPtr self, out int count);

        // The delegates stay referenced for the life of the process, since native code calls them.
        private static readonly Delegate[] methods =
        {
            new QueryInterfaceMethod(QueryInterface), new ReferenceMethod(AddRef),
            new ReferenceMethod(Release), new GetCountMethod(GetCount)
        };
        private static readonly IntPtr vtable = CreateVTable();

        private static IntPtr CreateVTable()
        {
            IntPtr table = Marshal.AllocHGlobal(IntPtr.Size * methods.Length);
            for (int i = 0; i < methods.Length; i++)
                Marshal.WriteIntPtr(table, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(methods[i]));
            return table;
        }

        /// <summary>A new COM object on each call (vtable, reference count, this application).</summary>
        public Workbooks Workbooks
        {
            get
            {
                IntPtr block = Marshal.AllocHGlobal(IntPtr.Size * 3);
                Marshal.WriteIntPtr(block, vtable);
                Marshal.WriteIntPtr(block, IntPtr.Size, (IntPtr)1);
                Marshal.WriteIntPtr(block, IntPtr.Size * 2, GCHandle.ToIntPtr(GCHandle.Alloc(this)));
                object workbooksObject = Marshal.GetObjectForIUnknown(block);
                Marshal.Release(block);
                return (Workbooks)workbooksObject;
            }
        }

        private static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr result)
        {
            if (iid != new Guid("00000000-0000-0000-C000-000000000046") && iid != typeof(Workbooks).GUID)
            {
                result = IntPtr.Zero;
                return unchecked((int)0x80004002);
            }
            AddRef(self);
            result = self;
            return 0;
        }

        private static int AddRef(IntPtr self)
        {
            int count = (int)Marshal.ReadIntPtr(self, IntPtr.Size) + 1;
            Marshal.WriteIntPtr(self, IntPtr.Size, (IntPtr)count);
            return count;
        }

        private static int Release(IntPtr self)
        {
            int count = (int)Marshal.ReadIntPtr(self, IntPtr.Size) - 1;
            Marshal.WriteIntPtr(self, IntPtr.Size, (IntPtr)count);
            if (count == 0)
            {
                GCHandle.FromIntPtr(Marshal.ReadIntPtr(self, IntPtr.Size * 2)).Free();
                Marshal.FreeHGlobal(self);
            }
            return count;
        }

        private static int GetCount(IntPtr self, out int count)
        {
            ApplicationClass application = (ApplicationClass)GCHandle.FromIntPtr(Marshal.ReadIntPtr(self, IntPtr.Size * 2)).Target;
            count = application.workbooks.Count;
            return 0;
        }

        #endregion
    }

    public class WorkbookClass : Workbook, Window
    {
        private readonly ApplicationClass application;
        internal object activeSheet;
        public readonly List<object> Sheets = new List<object>();

        internal WorkbookClass(ApplicationClass AApplication, string AName)
        {
            application = AApplication;
            Name = AName;
            activeSheet = AddWorksheet("Sheet1");
            application.selection = ((WorksheetClass)activeSheet).selection;
        }

        public string Name { get; private set; }

        internal ApplicationClass Application
        {
            get { return application; }
        }

        public WorksheetClass AddWorksheet(string AName)
        {
            WorksheetClass sheet = new WorksheetClass(this, AName);
            Sheets.Add(sheet);
            return sheet;
        }

        public ChartClass AddChart(string AName)
        {
            ChartClass chart = new ChartClass(this, AName);
            Sheets.Add(chart);
            return chart;
        }

        internal void Activate(object ASheet)
        {
            object oldSheet = activeSheet;
            activeSheet = ASheet;
            application.RaiseSheetChange(oldSheet, ASheet);
        }

        public void Close()
        {
            application.workbooks.Remove(this);
            // Only the deactivation is raised; Excel also activates the next open workbook's
            // window and raises WindowActivate for it.
            application.RaiseWindowDeactivate(this);
        }
    }

    public class ChartClass
    {
        private readonly WorkbookClass workbook;

        internal ChartClass(WorkbookClass AWorkbook, string AName)
        {
            workbook = AWorkbook;
            Name = AName;
        }

        public string Name { get; private set; }

        public void Activate()
        {
            workbook.Activate(this);
        }
    }

    public class WorksheetClass : Worksheet
    {
        private const int MaxRows = 1048576, MaxColumns = 16384;
        internal readonly WorkbookClass workbook;
        internal readonly Dictionary<long, object> cells = new Dictionary<long, object>();
        internal RangeClass selection;

        internal WorksheetClass(WorkbookClass AWorkbook, string AName)
        {
            workbook = AWorkbook;
            Name = AName;
            selection = get_Range("A1");
        }

        public string Name { get; private set; }

        public void Activate()
        {
            workbook.Activate(this);
        }

        /// <summary>A range by its A1 address: "B2", "A1:C3", "A:A", "1:2", areas joined by commas.</summary>
        public RangeClass get_Range(string Cell1)
        {
            List<int[]> areas = new List<int[]>();
            // Only plain cell, row and column addresses are read; defined names and
            // sheet-qualified references, which Excel accepts, are not understood here.
            foreach (string part in Cell1.Replace("$", "").ToUpperInvariant().Split(','))
            {
                string[] ends = part.Trim().Split(':');
                int[] first = ParseCell(ends[0]), last = ParseCell(ends[ends.Length - 1]);
                areas.Add(new int[] { first[0] == 0 ? 1 : first[0], first[1] == 0 ? 1 : first[1],
                                      last[0] == 0 ? MaxRows : last[0], last[1] == 0 ? MaxColumns : last[1] });
            }
            return new RangeClass(this, areas, 'c');
        }

        private static int[] ParseCell(string ACell)
        {
            Match match = Regex.Match(ACell, "^([A-Z]*)([0-9]*)$");
            int column = 0;
            foreach (char letter in match.Groups[1].Value)
                column = column * 26 + letter - 'A' + 1;
            return new int[] { match.Groups[2].Value == "" ? 0 : int.Parse(match.Groups[2].Value), column };
        }

        /// <summary>The smallest block holding every filled cell; A1 on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                // Only cells holding a value count; Excel's UsedRange also takes in cells that
                // were only formatted.
                int[] area = { MaxRows, MaxColumns, 1, 1 };
                foreach (long key in cells.Keys)
                {
                    int row = (int)(key / (MaxColumns + 1)), column = (int)(key % (MaxColumns + 1));
                    area = new int[] { Math.Min(area[0], row), Math.Min(area[1], column), Math.Max(area[2], row), Math.Max(area[3], column) };
                }
                if (cells.Count == 0)
                    area = new int[] { 1, 1, 1, 1 };
                return new RangeClass(this, new List<int[]> { area }, 'c');
            }
        }

        internal object GetValue(int ARow, int AColumn)
        {
            object value;
            cells.TryGetValue((long)ARow * (MaxColumns + 1) + AColumn, out value);
            return value;
        }

        internal void SetValue(int ARow, int AColumn, object AValue)
        {
            long key = (long)ARow * (MaxColumns + 1) + AColumn;
            if (AValue == null || AValue as string == "")
                cells.Remove(key);
            else
                cells[key] = AValue;
        }
    }

    /// <summary>
    /// Areas of (first row, first column, last row, last column); counted by cells, rows ('r') or
    /// columns ('l') of the first area, as Excel counts Rows and Columns.
    /// </summary>
    public class RangeClass : Range, Areas
    {
        internal readonly WorksheetClass sheet;
        internal readonly List<int[]> areas;
        private readonly char countBy;

        internal RangeClass(WorksheetClass ASheet, List<int[]> AAreas, char ACountBy)
        {
            sheet = ASheet;
            areas = AAreas;
            countBy = ACountBy;
        }

        public Areas Areas
        {
            get { return this; }
        }

        int Areas.Count
        {
            get { return areas.Count; }
        }

        Range Areas.this[int Index]
        {
            get { return new RangeClass(sheet, new List<int[]> { areas[Index - 1] }, 'c'); }
        }

        public Range Cells
        {
            get { return this; }
        }

        public Range Rows
        {
            get { return new RangeClass(sheet, areas, 'r'); }
        }

        public Range Columns
        {
            get { return new RangeClass(sheet, areas, 'l'); }
        }

        public int Count
        {
            get
            {
                if (countBy == 'r')
                    return areas[0][2] - areas[0][0] + 1;
                if (countBy == 'l')
                    return areas[0][3] - areas[0][1] + 1;
                int count = 0;
                foreach (int[] area in areas)
                    count += (area[2] - area[0] + 1) * (area[3] - area[1] + 1);
                return count;
            }
        }

        public Worksheet Worksheet
        {
            get { return sheet; }
        }

        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = areas[0][0] + Convert.ToInt32(RowIndex) - 1, column = areas[0][1] + Convert.ToInt32(ColumnIndex) - 1;
                return new RangeClass(sheet, new List<int[]> { new int[] { row, column, row, column } }, 'c');
            }
        }

        /// <summary>The first cell's value; a value written goes to every cell.</summary>
        public object Value2
        {
            // For a block of several cells Excel returns a two-dimensional array of all the
            // values; here only the first cell's value comes back.
            get { return sheet.GetValue(areas[0][0], areas[0][1]); }
            set
            {
                foreach (int[] area in areas)
                    for (int row = area[0]; row <= area[2]; row++)
                        for (int column = area[1]; column <= area[3]; column++)
                            sheet.SetValue(row, column, value);
            }
        }

        /// <summary>The stand-in's cells hold values only, never formulas.</summary>
        public object HasFormula
        {
            // Excel returns null when only some cells of the range hold formulas.
            get { return false; }
        }

        public string get_AddressLocal(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo)
        {
            List<string> parts = new List<string>();
            foreach (int[] area in areas)
            {
                string first = CellAddress(area[0], area[1], RowAbsolute, ColumnAbsolute, ReferenceStyle);
                string last = CellAddress(area[2], area[3], RowAbsolute, ColumnAbsolute, ReferenceStyle);
                parts.Add(first == last ? first : first + ":" + last);
            }
            // The separator between areas is always a comma and R1C1 uses the letters R and C,
            // whereas Excel's AddressLocal follows the user's language and list separator.
            string prefix = true.Equals(External) ? "[" + sheet.workbook.Name + "]" + sheet.Name + "!" : "";
            return prefix + string.Join(",", parts.ToArray());
        }

        private static string CellAddress(int ARow, int AColumn, object ARowAbsolute, object AColumnAbsolute, XlReferenceStyle AStyle)
        {
            // R1C1 addresses always come out absolute, whatever RowAbsolute, ColumnAbsolute and
            // RelativeTo say; Excel writes relative parts in brackets, counted from RelativeTo.
            if (AStyle == XlReferenceStyle.xlR1C1)
                return "R" + ARow + "C" + AColumn;
            string letters = "";
            for (int column = AColumn; column > 0; column = (column - 1) / 26)
                letters = (char)('A' + (column - 1) % 26) + letters;
            return (true.Equals(AColumnAbsolute) ? "$" : "") + letters + (true.Equals(ARowAbsolute) ? "$" : "") + ARow;
        }

        public object Select()
        {
            // The selection changes and the event is raised even when the sheet is not the active
            // one; in Excel, selecting a range on an inactive sheet fails.
            sheet.selection = this;
            sheet.workbook.Application.RaiseSelectionChange(sheet, this);
            return true;
        }
    }
}
