using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ObroVik.AddIns.ValuesConverter;
using ObroVik.AddIns.ValuesConverter.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObroVik.AddIns.ValuesConverter.Tests
{
    /// <summary>Fresh settings and unit catalogue for each test, and the start run on a script.</summary>
    internal static class Session
    {
        internal const string SettingsKey = @"Software\ObroVik\Measurement Units Converter for Microsoft Excel";
        private static readonly string dataFile = Path.Combine(Consts.ProductDirectory, "Data", "Units.xml");
        private static Control windowing;

        // The first start's About form is taken as done unless AFirstStart.
        internal static adxRegistry Reset(bool AFirstStart = false)
        {
            // Mono's Windows Forms go on serving other threads only while the thread that first
            // used them lives, so the tests' own thread uses them first.
            if (windowing == null)
            {
                windowing = new Control();
                windowing.CreateControl();
            }
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\ObroVik", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\Excel\Addins", false);
            File.Copy(Path.Combine(Consts.ProductDirectory, "Shipped", "Units.xml"), dataFile, true);
            adxRegistry settings = new adxRegistry(SettingsKey);
            if (!AFirstStart)
                settings.FirstStart = false;
            return settings;
        }

        internal static string Host(string AScript)
        {
            StringWriter output = new StringWriter();
            Program.Run(new StringReader(AScript), output);
            return output.ToString();
        }

        internal static T Control<T>(AddinModule AModule, Func<T, bool> AMatch) where T : class
        {
            return AModule.GetContainer().Components.OfType<T>().First(AMatch);
        }

        internal static void WaitFor(Func<bool> ACondition)
        {
            for (int i = 0; i < 500 && !ACondition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(ACondition());
        }
    }
}
