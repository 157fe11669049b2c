using System;
using System.Globalization;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace ObroVik.AddIns.Common.XL
{
    #region ExcelVersion

    // The Excel versions the add-ins know, by their major version number.
    internal enum ExcelVersion
    {
        Unknown = 0,
        Excel2000 = 9,
        Excel2002 = 10,
        Excel2003 = 11,
        Excel2007 = 12,
        Excel2010 = 14,
        Excel2013 = 15,
        Excel2016 = 16
    }

    #endregion

    #region adxExcelUtils

    /// <summary>
    /// What the add-ins know of the Excel they run in; Unknown until Initialize is called.
    /// </summary>
    internal class adxExcelApplication
    {
        internal ExcelVersion appVersion = ExcelVersion.Unknown;
        internal string ProductName = "Microsoft Excel";
        internal string ProductVersion = string.Empty;
        // Excel's object model, as read here, tells no service pack.
        internal string ProductServicePack = string.Empty;
        internal bool Is64bit;
        internal Excel._Application excelApp;
        internal CultureInfo excelCulture = CultureInfo.InvariantCulture;
    }

    internal static class adxExcelUtils
    {
        internal static adxExcelApplication Application = new adxExcelApplication();

        internal static void Initialize(Excel._Application AExcelApp)
        {
            adxExcelApplication application = new adxExcelApplication();
            application.excelApp = AExcelApp;
            application.ProductVersion = AExcelApp.Version;
            int major;
            if (int.TryParse(AExcelApp.Version.Split('.')[0], out major) && Enum.IsDefined(typeof(ExcelVersion), major) && major != 0)
            {
                application.appVersion = (ExcelVersion)major;
                application.ProductName = "Microsoft Excel " + application.appVersion.ToString().Substring("Excel".Length);
            }
            // The add-in runs inside Excel's process, so the process's bitness is Excel's.
            application.Is64bit = Environment.Is64BitProcess;
            application.excelCulture = new CultureInfo(AExcelApp.LanguageSettings.get_LanguageID(Office.MsoAppLanguageID.msoLanguageIDUI));
            Application = application;
        }
    }

    #endregion

    #region adxRangeUtils

    internal static class adxRangeUtils
    {
        internal static int RangeAreasCount(Excel.Range ARange)
        {
            return ARange.Areas.Count;
        }

        internal static int ColumnsCount(Excel.Range ARange)
        {
            return ARange.Columns.Count;
        }

        internal static int RowsCount(Excel.Range ARange)
        {
            return ARange.Rows.Count;
        }

        // The cells of every area of the range.
        internal static int CellsCount(Excel.Range ARange)
        {
            int count = 0;
            for (int i = 1; i <= ARange.Areas.Count; i++)
                count += ARange.Areas[i].Count;
            return count;
        }

        /// <summary>
        /// The range cut to its sheet's used range, so that a whole-column selection does not walk
        /// a million empty rows; the range itself when it lies wholly outside the used range.
        /// </summary>
        internal static Excel.Range GetUsedDataRange(Excel.Range ARange)
        {
            Excel.Range usedRange = adxExcelUtils.Application.excelApp.Intersect(ARange, ARange.Worksheet.UsedRange);
            return usedRange ?? ARange;
        }
    }

    #endregion

    #region adxWorksheetUtils

    internal static class adxWorksheetUtils
    {
        // A worksheet, not a chart sheet.
        internal static bool IsWorksheet(object ASheet)
        {
            return ASheet is Excel._Worksheet;
        }
    }

    #endregion
}
