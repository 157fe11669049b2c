// The start: a short stand-in for Excel as the add-in's host. It creates the in-memory Excel of
// stubs/, creates AddinModule and connects it as Office does, then does what a person does in
// Excel, one action per line of standard input, and prints what it is asked to show. The
// add-in's windows are real windows; actions go on being read while a modal one is open, so that
// a line can press its buttons. At the end of input the add-in is shut down as Office does.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ObroVik.MSO;
using ObroVik.XL;
using Excel = Microsoft.Office.Interop.Excel;

namespace ObroVik.AddIns.ValuesConverter.Host
{
    /// <summary>
    /// Holds the state every action shares on the UI thread: the queue fed by the reader thread,
    /// the stub Excel, the module once "start" has run, and the count of lines still running.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// The reader thread adds to this queue and OnWake on the UI thread takes one item per
        /// call. CompleteAdding marks the end of input, so IsCompleted can end the run once the
        /// queue is drained.
        /// </summary>
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        private readonly TextWriter output;
        private readonly Excel.ApplicationClass excel = new Excel.ApplicationClass();
        /// <summary>
        /// A hidden control whose handle is created in the constructor. BeginInvoke on it lets the
        /// reader thread post OnWake to the thread that runs Application.Run.
        /// </summary>
        private readonly Control invoker = new Control();
        private AddinModule module;
        /// <summary>
        /// The number of lines running, nested. A line that opens a modal window stays running
        /// while the next line runs inside that window's message loop, which raises depth from 1 to
        /// 2.
        /// </summary>
        private int depth;
        /// <summary>
        /// Set once so that wakes arriving after input has ended shut the module down and exit the
        /// thread only once.
        /// </summary>
        private bool finished;

        [STAThread]
        private static void Main()
        {
            Run(Console.In, Console.Out);
        }

        /// <summary>
        /// The calling thread must be STA for Windows Forms. Application.Run pumps messages until
        /// OnWake calls ExitThread, and the instance stays reachable through the delegates its
        /// constructor set up.
        /// </summary>
        internal static void Run(TextReader AInput, TextWriter AOutput)
        {
            new Program(AInput, AOutput);
            Application.Run();
        }

        private Program(TextReader AInput, TextWriter AOutput)
        {
            output = AOutput;
            // The handle must exist before the reader starts, because BeginInvoke on a control
            // without a handle throws. Creating it here ties the control to this thread.
            invoker.CreateControl();
            Thread reader = new Thread(delegate()
            {
                // Each line posts its own wake and the end of input posts one more, so OnWake runs
                // at least once per item and once more to see the collection completed.
                for (string line = AInput.ReadLine(); line != null; line = AInput.ReadLine())
                {
                    lines.Add(line);
                    Wake();
                }
                lines.CompleteAdding();
                Wake();
            });
            // A background thread still blocked in ReadLine does not keep the process alive after
            // ExitThread.
            reader.IsBackground = true;
            reader.Start();
        }

        private void Wake()
        {
            invoker.BeginInvoke(new MethodInvoker(OnWake));
        }

        // Runs the next line. A line runs inside the loop of a modal window that the line before
        // opened; while a line runs with no modal window open, the next one waits and tries again.
        private void OnWake()
        {
            string line;
            // Sleeping on a pool thread instead of here keeps this thread pumping messages, so the
            // running line can go on and either open its window or return.
            if (depth > 0 && TopWindow() == null)
            {
                ThreadPool.QueueUserWorkItem(delegate { Thread.Sleep(20); Wake(); });
                return;
            }
            // TryTake does not block; it returns false when the queue is empty for now or has been
            // completed.
            if (lines.TryTake(out line))
            {
                // Raised before Execute, so an OnWake that runs inside a modal loop opened by this
                // line sees depth above zero.
                depth++;
                try
                {
                    Execute(line.Trim());
                }
                catch (Exception exception)
                {
                    // A failing action only prints its error and the run goes on. GetBaseException
                    // reaches the innermost exception, for example the one inside a click run
                    // through Invoke.
                    output.WriteLine("error: " + exception.GetBaseException().Message);
                }
                depth--;
                // Posting another wake moves on to the next queued line, or to the shutdown check,
                // without waiting for new input.
                Wake();
            }
            else if (lines.IsCompleted && depth == 0 && !finished)
            {
                finished = true;
                if (module != null)
                {
                    // Shutdown is called in Office's order: OnBeginShutdown, then OnDisconnection.
                    // It is skipped when "start" never created the module.
                    module.OnBeginShutdown();
                    module.OnDisconnection();
                }
                Application.ExitThread();
            }
        }

        private void Execute(string ALine)
        {
            // Blank lines and lines starting with # do nothing.
            if (ALine == "" || ALine.StartsWith("#"))
                return;
            // The action is split off at the first space and the rest at the first '='. For
            // example, "ribbon From: = Inch" gives the action "ribbon", rest "From: = Inch" and
            // choice ["From: ", " Inch"].
            string[] words = ALine.Split(new char[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            string[] choice = rest.Split(new char[] { '=' }, 2);
            // The result is null while a chart sheet is active, so cell, select and print need a
            // worksheet active.
            Excel.WorksheetClass sheet = excel.ActiveSheet as Excel.WorksheetClass;
            switch (words[0])
            {
                case "version": excel.Version = rest; break;
                case "automation": excel.UserControl = false; break;
                case "start":
                    module = new AddinModule();
                    module.OnConnection(excel);
                    module.OnStartupComplete();
                    break;
                case "cell":
                    string[] cell = rest.Split(new char[] { ' ' }, 2);
                    double number;
                    // The value is parsed with the invariant culture. "cell A1 12.5" stores the
                    // number 12.5, while "cell A1 abc" stores the text. A line with no value after
                    // the address throws, and the error is printed.
                    sheet.get_Range(cell[0]).Value2 = double.TryParse(cell[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : cell[1];
                    break;
                case "select": sheet.get_Range(rest).Select(); break;
                // Activates the worksheet with exactly this name, or adds and activates a new one.
                case "sheet": (excel.ActiveWorkbook.Sheets.OfType<Excel.WorksheetClass>().FirstOrDefault(s => s.Name == rest) ?? excel.ActiveWorkbook.AddWorksheet(rest)).Activate(); break;
                case "chart": excel.ActiveWorkbook.AddChart(rest).Activate(); break;
                case "open": excel.AddWorkbook(rest); break;
                case "close": excel.ActiveWorkbook.Close(); break;
                case "ribbon":
                case "bar":
                    Component control = FindControl(words[0] == "ribbon", choice[0]);
                    string idOrTag = control is ADXRibbonControl ? ((ADXRibbonControl)control).Id : ((ADXCommandBarControl)control).ControlTag;
                    // A combo-box choice passes the trimmed text after '='. A line without '='
                    // passes false.
                    module.OnControlAction(idOrTag, choice.Length > 1 ? (object)choice[1].Trim() : false);
                    break;
                // Enum.Parse here is case-sensitive and throws for a name the enum lacks.
                case "scheme": module.OfficeColorScheme = (OfficeColorScheme)Enum.Parse(typeof(OfficeColorScheme), rest); break;
                case "register": AddinModule.AddinRegister(typeof(AddinModule)); break;
                case "unregister": AddinModule.AddinUnregister(typeof(AddinModule)); break;
                case "addins": PrintAddins(); break;
                case "print": PrintCells(sheet.get_Range(rest)); break;
                case "controls": PrintControls(); break;
                case "pane": PrintPane(); break;
                case "windows": PrintWindows(); break;
                case "press": Press(rest); break;
                default: output.WriteLine("unknown action: " + ALine); break;
            }
        }

        #region Finding

        private static string Plain(string ACaption)
        {
            // Trims the caption and drops trailing colons, so "  From: " and "from" both reduce to
            // "From" and "from", which match ignoring case.
            return ACaption.Trim().TrimEnd(':').Trim();
        }

        private Component FindControl(bool ARibbon, string ACaption)
        {
            foreach (IComponent component in module.GetContainer().Components)
            {
                // Only ribbon controls are checked for a ribbon action and only command-bar
                // controls for a bar action. The first match in container order wins.
                string caption = component is ADXRibbonControl && ARibbon ? ((ADXRibbonControl)component).Caption :
                                 component is ADXCommandBarControl && !ARibbon ? ((ADXCommandBarControl)component).Caption : null;
                if (caption != null && string.Equals(Plain(caption), Plain(ACaption), StringComparison.OrdinalIgnoreCase))
                    return (Component)component;
            }
            throw new ArgumentException("no control " + ACaption);
        }

        private static Form TopWindow()
        {
            // Searches from the last open form backwards and returns the first visible modal one,
            // or null.
            for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
                if (Application.OpenForms[i].Visible && Application.OpenForms[i].Modal)
                    return Application.OpenForms[i];
            return null;
        }

        // Clicks the button with this text in the open modal window, on that window's thread.
        private void Press(string AText)
        {
            Form window = TopWindow();
            Button button = window == null ? null : FindButton(window, AText);
            if (button == null)
                throw new ArgumentException("no button " + AText);
            // Invoke runs the click on the window's thread and returns only after the click has
            // run.
            window.Invoke(new MethodInvoker(button.PerformClick));
        }

        private static Button FindButton(Control AParent, string AText)
        {
            foreach (Control control in AParent.Controls)
            {
                // Searches depth-first. A Button is compared by its text with every '&' removed
                // and case kept, so "&OK" matches "OK". The children of a non-matching button are
                // not searched.
                Button button = control as Button ?? (Button)FindButton(control, AText);
                if (button != null && button.Text.Replace("&", "") == AText)
                    return button;
            }
            return null;
        }

        #endregion

        #region Printing

        private void PrintCells(Excel.RangeClass ARange)
        {
            // Areas and cells are 1-based. Each cell prints as its relative address and its Value2
            // in the invariant culture, for example "A1 = 12.5"; an empty cell prints nothing
            // after "= ".
            for (int area = 1; area <= ARange.Areas.Count; area++)
            {
                Excel.Range cells = ARange.Areas[area];
                for (int row = 1; row <= cells.Rows.Count; row++)
                    for (int column = 1; column <= cells.Columns.Count; column++)
                    {
                        Excel.Range cell = (Excel.Range)cells[row, column];
                        output.WriteLine("{0} = {1}", cell.get_AddressLocal(false, false, Excel.XlReferenceStyle.xlA1, false, null), Convert.ToString(cell.Value2, CultureInfo.InvariantCulture));
                    }
            }
        }

        private void PrintControls()
        {
            foreach (IComponent component in module.GetContainer().Components)
            {
                if (component is ADXRibbonButton)
                    output.WriteLine("ribbon {0}: enabled={1} pressed={2}", Plain(((ADXRibbonButton)component).Caption), ((ADXRibbonButton)component).Enabled, ((ADXRibbonButton)component).Pressed);
                if (component is ADXRibbonComboBox)
                {
                    ADXRibbonComboBox combo = (ADXRibbonComboBox)component;
                    output.WriteLine("ribbon {0}: enabled={1} text={2} items={3}", Plain(combo.Caption), combo.Enabled, combo.Text,
                                     string.Join("|", combo.Items.ConvertAll(delegate(ADXRibbonItem item) { return item.Caption; }).ToArray()));
                }
                if (component is ADXCommandBarButton)
                    output.WriteLine("bar {0}: enabled={1} state={2}", Plain(((ADXCommandBarButton)component).Caption), ((ADXCommandBarButton)component).Enabled, ((ADXCommandBarButton)component).State);
                if (component is ADXCommandBarComboBox)
                {
                    ADXCommandBarComboBox combo = (ADXCommandBarComboBox)component;
                    output.WriteLine("bar {0}: enabled={1} text={2} items={3}", Plain(combo.Caption), combo.Enabled, combo.Text, string.Join("|", combo.Items.ToArray()));
                }
                if (component is ADXCommandBar)
                    output.WriteLine("command bar {0}: controls={1}", ((ADXCommandBar)component).CommandBarName, ((ADXCommandBar)component).Controls.Count);
            }
            // The skin name is printed after all the controls.
            output.WriteLine("skin: " + DevExpress.LookAndFeel.UserLookAndFeel.Default.SkinName);
        }

        private void PrintPane()
        {
            ADXExcelTaskPane pane = null;
            // If the container holds several pane items, the last one wins.
            foreach (IComponent component in module.GetContainer().Components)
                if (component is ADXExcelTaskPanesCollectionItem)
                    pane = ((ADXExcelTaskPanesCollectionItem)component).TaskPaneInstance;
            // A missing pane prints as hidden too, and its texts are printed only when it is
            // visible.
            output.WriteLine("pane: " + (pane != null && pane.Visible ? "visible" : "hidden"));
            if (pane != null && pane.Visible)
                PrintTexts(pane);
        }

        private void PrintWindows()
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.Visible)
                {
                    // Only visible forms are listed; modal ones are marked.
                    output.WriteLine("window: {0}{1}", form.Text, form.Modal ? " (modal)" : "");
                    PrintTexts(form);
                }
            }
        }

        private void PrintTexts(Control AParent)
        {
            foreach (Control control in AParent.Controls)
            {
                // Every nested control prints at the same indent. A control's children are walked
                // even when it is hidden or has no text. Only controls derived from ButtonBase are
                // marked disabled.
                if (control.Visible && control.Text != "")
                    output.WriteLine("  {0}{1}", control.Text, control is ButtonBase && !control.Enabled ? " (disabled)" : "");
                PrintTexts(control);
            }
        }

        private void PrintAddins()
        {
            // When the per-user Excel add-ins key is absent, nothing is printed.
            using (RegistryKey addins = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Excel\Addins"))
            {
                foreach (string name in addins == null ? new string[0] : addins.GetSubKeyNames())
                    using (RegistryKey addin = addins.OpenSubKey(name))
                        output.WriteLine("addin {0}: {1}, LoadBehavior={2}", name, addin.GetValue("FriendlyName"), addin.GetValue("LoadBehavior"));
            }
        }

        #endregion
    }
}
