/*
 * Exercises ProgressForm's two entry points. DialogExecute runs the given method while the dialog
 * is up and returns a DialogResult. DialogExecuteThread's method updates the dialog from another
 * thread. Dialog finds the live form through ProgressForm.CurrentHandle. Shown reads the hint and
 * the private progressBar field inside Invoke, on the form's own thread. A zero CurrentHandle is
 * how the tests tell that a dialog has closed.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ObroVik.AddIns.Templates;
using Xunit;

namespace ObroVik.AddIns.ValuesConverter.Tests
{
    /// <summary>The progress dialog API.</summary>
    public class ProgressFormTests
    {
        public ProgressFormTests()
        {
            Session.Reset();
        }

        private static ProgressForm Dialog()
        {
            // Valid only while a dialog is up; with a zero handle FromHandle finds no form.
            return (ProgressForm)Control.FromHandle(ProgressForm.CurrentHandle);
        }

        // The dialog's hint and bar, read on the dialog's own thread.
        private static string Shown(ProgressForm AForm)
        {
            return (string)AForm.Invoke(new Func<string>(delegate
            {
                ProgressBarControl bar = (ProgressBarControl)typeof(ProgressForm).GetField("progressBar", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AForm);
                return AForm.lblHint.Text + " " + bar.Position + "/" + bar.Properties.Maximum;
            }));
        }

        [Fact]
        public void DialogExecuteRunsTheMethodOnTheDialog()
        {
            string shown = null;
            object data = null;
            // The last argument, "data", reaches the method as e.DataObj, and a method that
            // returns without cancelling gives OK.
            DialogResult result = ProgressForm.DialogExecute(delegate(ProgressValueArgs e)
            {
                e.Text = "Converting";
                e.MaxValue = 10;
                // Two UpdatePosition calls with MaxValue 10 leave the bar at 1 of 10, as the
                // expected text shows.
                e.UpdatePosition();
                e.UpdatePosition();
                shown = Shown(Dialog());
                data = e.DataObj;
            }, true, "data");
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("Converting 1/10", shown);
            Assert.Equal("data", data);
        }

        // A run cancelled on the dialog reports Cancel, and the next run starts uncancelled.
        [Fact]
        public void DialogExecuteReportsCancelAndTheNextRunStartsAfresh()
        {
            DialogResult cancelled = ProgressForm.DialogExecute(delegate(ProgressValueArgs e)
            {
                ((Button)Dialog().Controls.Find("cancelButton", false)[0]).PerformClick();
            }, true, null);
            // Starts true so the assertion fails unless the second run really reports e.Cancel as
            // false.
            bool seen = true;
            DialogResult next = ProgressForm.DialogExecute(delegate(ProgressValueArgs e)
            {
                seen = e.Cancel;
            }, true, null);
            Assert.Equal(DialogResult.Cancel, cancelled);
            Assert.False(seen);
            Assert.Equal(DialogResult.OK, next);
        }

        [Fact]
        public void DialogExecuteThreadPostsUpdatesAndTheClosingMessageEndsTheDialog()
        {
            ProgressForm dialog = null;
            ProgressForm.DialogExecuteThread(delegate(ProgressValueArgs e)
            {
                dialog = Dialog();
                e.Text = "Step";
                e.MaxValue = 5;
                // 9 is past MaxValue 5, and the bar is shown at 5/5, its maximum.
                e.UpdatePosition(9);
                Session.WaitFor(() => Shown(dialog) == "Step 5/5");
                Assert.False(e.Cancel);
            }, true, null);
            // Once the method returns, the dialog ends: the form is disposed and CurrentHandle
            // goes back to zero.
            Session.WaitFor(() => dialog.IsDisposed && ProgressForm.CurrentHandle == IntPtr.Zero);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CancelOnTheDialogIsSeenByTheMethod(bool AButton)
        {
            bool cancelled = false;
            ProgressForm.DialogExecuteThread(delegate(ProgressValueArgs e)
            {
                ProgressForm dialog = Dialog();
                // The click or the Escape key is raised on the dialog's thread; the method's
                // thread then waits until e.Cancel turns true.
                dialog.Invoke(new MethodInvoker(delegate
                {
                    if (AButton)
                        ((Button)dialog.Controls.Find("cancelButton", false)[0]).PerformClick();
                    else
                        typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { new KeyEventArgs(Keys.Escape) });
                }));
                Session.WaitFor(() => e.Cancel);
                cancelled = e.Cancel;
            }, true, null);
            Assert.True(cancelled);
            Session.WaitFor(() => ProgressForm.CurrentHandle == IntPtr.Zero);
        }
    }
}
