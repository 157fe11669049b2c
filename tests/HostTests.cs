/*
 * Drives the add-in end to end through Session.Host, which takes a newline-separated script of
 * commands and returns a text record that each test searches by Contains, Matches or a regex
 * count. Session.Reset clears state first and returns the adxRegistry holding the saved settings.
 * A test can seed a choice before the script runs and read back afterwards what the script saved.
 * Several tests run Host twice against the same settings to show what survives a restart.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using ObroVik.AddIns.Templates;
using ObroVik.MSO;
using Xunit;

namespace ObroVik.AddIns.ValuesConverter.Tests
{
    /// <summary>The add-in's jobs, run from the start on scripts as a person would.</summary>
    public class HostTests
    {
        /// <summary>
        /// The items both Unit combos carry once filled; it is appended to an expected control
        /// line, so the five measurements are checked in this order.
        /// </summary>
        private const string Units = "items=Area|Length|Mass|Temperature|Volume";

        [Fact]
        public void StartFillsTheListsAndRestoresTheSavedChoices()
        {
            // Seeding Volume before start means the From and To combos are built from the volume
            // units, with Liter and Gallon as their shown text.
            Session.Reset().ActiveMeasurement = "Volume";
            string output = Session.Host("start\ncontrols\n");
            Assert.Contains("ribbon Unit: enabled=True text=Volume " + Units, output);
            Assert.Contains("bar Unit: enabled=True text=Volume " + Units, output);
            Assert.Contains("ribbon From: enabled=True text=Liter items=Gallon (UK)|Gallon (US)|Pint (UK)|Pint (US)|Cubic foot|Cubic meter|Milliliter|Liter", output);
            Assert.Contains("bar To: enabled=True text=Gallon items=Gallon (UK)|", output);
        }

        [Fact]
        public void AnUnknownExcelVersionIsToldAndNothingIsFilled()
        {
            Session.Reset();
            string output = Session.Host("version 99.0\nstart\nwindows\npress OK\ncontrols\n");
            Assert.Contains("window: Measurement Units Converter for Microsoft Excel (modal)", output);
            // The pattern ends at the line break straight after items=, so it passes only when the
            // Unit combo has no text and no items at all.
            Assert.Matches("ribbon Unit: enabled=True text= items=\r?\n", output);
        }

        [Fact]
        public void AnAutomationStartLeavesTheAddinInert()
        {
            adxRegistry settings = Session.Reset(true);
            // The bar Unit choice in this script is not saved: the settings keep an empty
            // ActiveMeasurement, and FirstStart stays true.
            string output = Session.Host("automation\nstart\nwindows\nbar Unit = Mass\ncontrols\n");
            Assert.DoesNotContain("window:", output);
            Assert.Matches("ribbon Unit: enabled=True text= items=\r?\n", output);
            Assert.Equal("", settings.ActiveMeasurement);
            Assert.True(settings.FirstStart);
        }

        [Fact]
        public void TheFirstStartShowsTheAboutFormOnce()
        {
            adxRegistry settings = Session.Reset(true);
            string output = Session.Host("start\nwindows\npress OK\n");
            Assert.Contains("window: About IxneNex.com Measurement Units Converter for Microsoft Excel (modal)", output);
            Assert.Contains("Version 1.0.0.0 (not registered)", output);
            Assert.False(settings.FirstStart);
            // A second start on the same settings, with FirstStart now false, lists no About
            // window.
            Assert.DoesNotContain("About", Session.Host("start\nwindows\n"));
        }

        [Fact]
        public void ChoosingTheMeasurementRebuildsFromAndToAndIsSaved()
        {
            adxRegistry settings = Session.Reset();
            // Ribbon and bar each have their own Unit combo; Mass, the last one chosen, is the
            // value left in the settings.
            string output = Session.Host("start\nribbon Unit = Temperature\ncontrols\nbar Unit = Mass\ncontrols\n");
            Assert.Contains("ribbon From: enabled=True text=Celsius items=Fahrenheit|Celsius|Kelvin", output);
            Assert.Contains("bar To: enabled=True text=Pound items=Ton (UK)|Ton (US)|Pound|Ounce|Tonne|Gram|Kilogram", output);
            Assert.Equal("Mass", settings.ActiveMeasurement);
        }

        [Fact]
        public void ChosenUnitsAreBackAfterARestart()
        {
            Session.Reset();
            Session.Host("start\nribbon Unit = Length\nribbon From = Mile\nbar Unit = Length\nbar To = Yard\n");
            // A fresh Host run on the same settings, so Mile and Yard here come back from what the
            // first script saved.
            string output = Session.Host("start\ncontrols\n");
            Assert.Contains("ribbon From: enabled=True text=Mile ", output);
            Assert.Contains("bar To: enabled=True text=Yard ", output);
        }

        [Fact]
        public void ConvertRangeIsRefusedByTheLicence()
        {
            Session.Reset();
            string output = Session.Host("start\ncell A1 12\ncell A2 hello\nselect A1:A2\nribbon Convert Range\nwindows\npress Close\n" +
                                         "bar Convert Range\nwindows\nprint A1:A2\n");
            // Both Convert Range buttons are pressed, yet the trial message is matched exactly
            // once; the printed cells keep 12 and hello, so nothing was converted.
            Assert.Single(Regex.Matches(output, "Your trial period has expired.").Cast<Match>());
            Assert.Contains("  Continue (disabled)", output);
            Assert.Contains("A1 = 12", output);
            Assert.Contains("A2 = hello", output);
        }

        [Fact]
        public void ConvertingOverFiveThousandCellsShowsTheProgressDialogUntilTheRunEnds()
        {
            Session.Reset();
            bool shown = false, running = true;
            // Polls on a second thread because Host does not hand back the dialog; shown latches
            // true once a non-zero handle is seen.
            Thread watcher = new Thread(delegate() { while (running) shown |= ProgressForm.CurrentHandle != System.IntPtr.Zero; });
            watcher.Start();
            // A1:B2501 is 2 columns by 2501 rows, 5002 cells, just over the five thousand in the
            // test's name.
            Session.Host("start\nselect A1:B2501\nbar Convert Range\n");
            // running is cleared only after the handle is back to zero, so the watcher covers the
            // whole run before it is joined.
            Session.WaitFor(() => ProgressForm.CurrentHandle == System.IntPtr.Zero);
            running = false;
            watcher.Join();
            Assert.True(shown);
        }

        [Fact]
        public void EachLaunchControlAsksTheTrialPromptAndThePaneStaysClosed()
        {
            Session.Reset();
            string output = Session.Host("start\nribbon Units Converter\nwindows\npress Close\n" +
                                         "bar Measurement Units Converter for Microsoft Excel\nwindows\npress Close\n" +
                                         "bar Values Converter for Microsoft Excel\nwindows\npress Close\npane\n");
            // One prompt per launch control: the ribbon button and the two bar buttons give three
            // matches.
            Assert.Equal(3, Regex.Matches(output, "Your trial period has expired.").Count);
            Assert.Contains("pane: hidden", output);
        }

        [Fact]
        public void APaneSavedVisibleIsRestoredBehindTheTrialPrompt()
        {
            adxRegistry settings = Session.Reset();
            settings.PanelVisible = true;
            string output = Session.Host("start\npane\nwindows\npress Close\npane\ncontrols\n");
            // The order in the pattern shows the pane was opened first and hidden once the prompt
            // was closed; the saved flag is then false.
            Assert.Matches("pane: visible(.|\n)*Your trial period has expired.(.|\n)*pane: hidden", output);
            Assert.Contains("ribbon Units Converter: enabled=True pressed=False", output);
            Assert.False(settings.PanelVisible);
        }

        [Fact]
        public void TheButtonsFollowTheSheetAndTheWorkbooks()
        {
            Session.Reset();
            // Collects the Convert Range enabled state from each controls listing in script order:
            // chart sheet, worksheet, after closing the workbook, after opening Book2.
            string[] states = Regex.Matches(Session.Host("start\nchart Chart1\ncontrols\nsheet Sheet1\ncontrols\nclose\ncontrols\nopen Book2\ncontrols\nclose\n"),
                                            "ribbon Convert Range: enabled=(\\w+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(new[] { "False", "True", "False", "True" }, states);
            Assert.True(Session.Control<ADXRibbonButton>(AddinModule.CurrentInstance, b => b.Caption == "Convert Range").Enabled);
        }

        [Fact]
        public void AColourSchemeChangeSetsTheMatchingSkin()
        {
            Session.Reset();
            Assert.Contains("skin: Office 2007 Black", Session.Host("start\nscheme Black\ncontrols\n"));
        }

        [Fact]
        public void RegisteringWritesAndUnregisteringRemovesExcelsRegistration()
        {
            Session.Reset();
            string output = Session.Host("register\naddins\nunregister\naddins\n");
            // LoadBehavior=16 must match a whole line, case-insensitively, and only once across
            // both addins listings; after unregistering, the Excel Addins key under the current
            // user has no subkeys left.
            Assert.Single(Regex.Matches(output, "^addin xlValuesConverter.AddinModule: Measurement Units Converter for Microsoft Excel, LoadBehavior=16", RegexOptions.IgnoreCase | RegexOptions.Multiline).Cast<Match>());
            using (RegistryKey addins = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Excel\Addins"))
                Assert.Empty(addins.GetSubKeyNames());
        }
    }
}
