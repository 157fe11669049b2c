/*
 * Checks the Units Converter pane on an AddinModule connected by hand to an
 * Excel.ApplicationClass, with Length as the saved measurement and 10 in A1. ShowPanel reaches the
 * module's non-public method of that name by reflection and returns the pane from its task pane
 * item. The first call opens the pane and the second hides it. Texts reads the pane's controls
 * back as strings for the assertions.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObroVik.MSO;
using ObroVik.XL;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ObroVik.AddIns.ValuesConverter.Tests
{
    /// <summary>
    /// The Units Converter pane, behind the trial gate: AddinModule.ShowPanel, which the start-up
    /// restore runs, opens it.
    /// </summary>
    public class PaneTests
    {
        private readonly Excel.ApplicationClass excel = new Excel.ApplicationClass();
        private readonly AddinModule module;

        public PaneTests()
        {
            Session.Reset().ActiveMeasurement = "Length";
            ((Excel.WorksheetClass)excel.ActiveSheet).get_Range("A1").Value2 = 10.0;
            module = new AddinModule();
            module.OnConnection(excel);
            // Connects the module and runs its start-up before any test opens the pane.
            module.OnStartupComplete();
        }

        private ValuesConverterCombo ShowPanel()
        {
            typeof(AddinModule).GetMethod("ShowPanel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(module, null);
            return (ValuesConverterCombo)Session.Control<ADXExcelTaskPanesCollectionItem>(module, i => true).TaskPaneInstance;
        }

        private static string[] Texts(Form APane)
        {
            // The controls are reversed so that index 0 is the range address, 1 the value with its
            // unit and 2 the converted value, as the tests read them.
            return APane.Controls.Cast<Control>().Select(c => c.Text).Reverse().ToArray();
        }

        [Fact]
        public void ShowPanelOpensThePaneConvertedAndASecondOneHidesIt()
        {
            ValuesConverterCombo pane = ShowPanel();
            Assert.True(pane.Visible);
            Assert.Equal("[Book1]Sheet1!$A$1", Texts(pane)[0]);
            Assert.Equal("10 Meter", Texts(pane)[1]);
            // 10 meters divided by 0.3048 meters per foot gives 32.80839895 feet, compared by its
            // start only.
            Assert.StartsWith("32.80839895", Texts(pane)[2]);
            Assert.True(Session.Control<ADXRibbonButton>(module, b => b.Caption == "Units Converter").Pressed);
            Assert.True(new adxRegistry(Session.SettingsKey).PanelVisible);

            // Waits for the pane to be active before the second ShowPanel, which hides it and
            // clears both the pressed state and the saved flag.
            Session.WaitFor(() => pane.Active);
            ShowPanel();
            Assert.False(pane.Visible);
            Assert.Equal(ADXMsoButtonState.msoButtonUp, Session.Control<ADXCommandBarButton>(module, b => b.Caption.StartsWith("Measurement")).State);
            Assert.False(new adxRegistry(Session.SettingsKey).PanelVisible);
            pane.Dispose();
        }

        [Fact]
        public void TheOpenPaneFollowsTheSelectionAndTheSheetsAndAChartSheetHidesIt()
        {
            ValuesConverterCombo pane = ShowPanel();
            Excel.WorksheetClass sheet = (Excel.WorksheetClass)excel.ActiveSheet;
            sheet.get_Range("B2").Value2 = 100.0;
            sheet.get_Range("B2:C3").Select();
            Assert.Equal(new[] { "[Book1]Sheet1!$B$2:$C$3", "100 Meter" }, Texts(pane).Take(2));

            Excel.WorksheetClass second = excel.ActiveWorkbook.AddWorksheet("Sheet2");
            second.get_Range("A1").Value2 = 1.0;
            second.Activate();
            Assert.Equal(new[] { "[Book1]Sheet2!$A$1", "1 Meter" }, Texts(pane).Take(2));
            // Switching sheets updates the pane: 1 meter divided by 0.3048 is 3.280839895 feet.
            Assert.StartsWith("3.280839895", Texts(pane)[2]);

            // A chart sheet hides the pane and disables the Units Converter button.
            excel.ActiveWorkbook.AddChart("Chart1").Activate();
            Assert.False(pane.Visible);
            Assert.False(Session.Control<ADXRibbonButton>(module, b => b.Caption == "Units Converter").Enabled);
            pane.Dispose();
        }
    }
}
