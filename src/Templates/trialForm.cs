using System.Diagnostics;
using System.Windows.Forms;

namespace ObroVik.AddIns.Templates
{
    /// <summary>
    /// The trial prompt: the trial days left and a Buy link. Continue returns OK and is enabled
    /// only while trial days remain; any other close returns Cancel.
    /// </summary>
    internal class trialForm : Form
    {
        internal trialForm(RegistratorInfo AInfo)
        {
            int days = AInfo.TrialDays;
            FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Dock = DockStyle.Fill, AutoSize = true };
            Text = AInfo.ProductName;
            panel.Controls.Add(new Label { Text = days > 0 ? "Trial days left: " + days : "Your trial period has expired.", AutoSize = true });
            LinkLabel buyLink = new LinkLabel { Text = "Buy now", AutoSize = true };
            buyLink.LinkClicked += delegate { Process.Start(AInfo.PurchasePage); };
            panel.Controls.Add(buyLink);
            Button continueButton = new Button { Text = "Continue", DialogResult = DialogResult.OK, Enabled = days > 0 };
            Button closeButton = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
            panel.Controls.Add(continueButton);
            panel.Controls.Add(closeButton);
            CancelButton = closeButton;
            Controls.Add(panel);
            AutoSize = true;
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
