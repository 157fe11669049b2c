/*
 * Checks the rules beneath the add-in's jobs without a script. It covers unit conversion through
 * AddinModule.RecalculateValue, range counting and trimming through adxRangeUtils, Excel version
 * detection and the licence helper. Each test gets a fresh module with a new DimensionClasses as
 * its RootCollection. Tests that use these helpers run adxExcelUtils.Initialize against their
 * Excel application first.
 */
using System;
using ObroVik.AddIns.Common.XL;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace ObroVik.AddIns.ValuesConverter.Tests
{
    /// <summary>The rules the jobs rest on: conversion, ranges, Excel versions and the licence.</summary>
    public class RulesTests
    {
        private readonly AddinModule module;
        private readonly Excel.ApplicationClass excel = new Excel.ApplicationClass();

        public RulesTests()
        {
            Session.Reset();
            module = new AddinModule();
            module.RootCollection = new DimensionClasses();
        }

        [Theory]
        [InlineData("Length", "Meter", "Foot", 3.048, 10.0)]
        [InlineData("Temperature", "Celsius", "Fahrenheit", 100.0, 212.0)]
        [InlineData("Volume", "Gallon (UK)", "Liter", 2.0, 9.09218)]
        public void RecalculateValueConverts(string AMeasurement, string AFrom, string ATo, double AValue, double AExpected)
        {
            // Compared to 9 decimal places: 3.048 m / 0.3048 = 10 ft, 100 °C = 212 °F, and 2 ×
            // 4.54609 = 9.09218 L.
            Assert.Equal(AExpected, (double)module.RecalculateValue(AValue, AMeasurement, AFrom, ATo), 9);
        }

        [Theory]
        [InlineData("Length", "", "Foot", 5.0)]
        [InlineData("Length", "Meter", "", 5.0)]
        [InlineData("Speed", "Meter", "Foot", 5.0)]
        [InlineData("Length", "Meter", "Parsec", 5.0)]
        [InlineData("Length", "Parsec", "Foot", 5.0)]
        [InlineData("Length", "Meter", "Foot", "text")]
        [InlineData("Length", "Meter", "Foot", true)]
        [InlineData("Length", "Meter", "Foot", null)]
        public void RecalculateValueHandsBackWhatItCannotConvert(string AMeasurement, string AFrom, string ATo, object AValue)
        {
            // Empty unit names, an unknown measurement or unit, and text, bool or null values all
            // come back as the same value that went in.
            Assert.Equal(AValue, module.RecalculateValue(AValue, AMeasurement, AFrom, ATo));
        }

        [Fact]
        public void AMultiAreaSelectionIsCountedAreaByArea()
        {
            Excel.Range range = ((Excel.WorksheetClass)excel.ActiveSheet).get_Range("A1:B2,D1:D3");
            // A1:B2 gives 4 cells and D1:D3 gives 3, 7 in all; Areas is 1-based, so Areas[2] is
            // D1:D3, one column by three rows.
            Assert.Equal(2, adxRangeUtils.RangeAreasCount(range));
            Assert.Equal(7, adxRangeUtils.CellsCount(range));
            Assert.Equal(1, adxRangeUtils.ColumnsCount(range.Areas[2]));
            Assert.Equal(3, adxRangeUtils.RowsCount(range.Areas[2]));
        }

        [Fact]
        public void AWholeColumnSelectionIsCutToTheUsedRange()
        {
            Excel.WorksheetClass sheet = (Excel.WorksheetClass)excel.ActiveSheet;
            sheet.get_Range("A2:A4").Value2 = 1.0;
            adxExcelUtils.Initialize(excel);
            // The whole columns A:B are cut to the filled cells, leaving only $A$2:$A$4.
            Assert.Equal("$A$2:$A$4", adxRangeUtils.GetUsedDataRange(sheet.get_Range("A:B")).get_AddressLocal(true, true, Excel.XlReferenceStyle.xlA1, false, null));
        }

        [Theory]
        [InlineData("14.0", 14, "Microsoft Excel 2010")]
        [InlineData("99.0", 0, "Microsoft Excel")]
        public void TheExcelVersionIsKnownOrUnknown(string AVersion, int AExpected, string AProductName)
        {
            excel.Version = AVersion;
            adxExcelUtils.Initialize(excel);
            // The known version 14.0 maps to 14 and its product name; 99.0 maps to 0 and a name
            // with no year.
            Assert.Equal((ExcelVersion)AExpected, adxExcelUtils.Application.appVersion);
            Assert.Equal(AProductName, adxExcelUtils.Application.ProductName);
        }

        [Fact]
        public void TheLicenceHelperRefusesAndTheSupportMailTellsTheState()
        {
            excel.Version = "15.0";
            ((Office.LanguageSettingsClass)excel.LanguageSettings).InstallLanguageID = 1031;
            adxExcelUtils.Initialize(excel);
            using (AdxThreadInfo info = new AdxThreadInfo())
            {
                Assert.False(info.RegisteredVersion);
                Assert.False(info.ActivatedVersion);
                Assert.Equal(0, info.TrialDays);
                // The mail link is unescaped before comparing. With no registration or activation
                // and 0 trial days, the subject says trial and carries Excel version 15.0, which
                // the body names as Excel 2013.
                string mail = Uri.UnescapeDataString(info.GenerateSupportMail());
                Assert.StartsWith("mailto:support@units-converter.example?subject=IxneNex.com Measurement Units Converter for Microsoft Excel version 1.0.0.0 (trial)/15.0&body=", mail);
                Assert.Contains("Microsoft Excel 2013", mail);
                Assert.Contains("MUI Pack Locale - English (United States)", mail);
                Assert.Contains("User locale - ", mail);
            }
        }
    }
}
