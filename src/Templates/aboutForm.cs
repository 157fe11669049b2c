/*
 * Builds the About window in code from one RegistratorInfo: a top-down panel holding two labels,
 * four links and an OK button. The links open their targets only when clicked.
 */
using System.Diagnostics;
using System.Windows.Forms;
using ObroVik.AddIns.Common;

namespace ObroVik.AddIns.Templates
{
    /// <summary>
    /// The About form: the product, its version with the registration state, and links to the home
    /// page, the purchase page, the support mail and the help file. OK closes it.
    /// </summary>
    internal class aboutForm : Form
    {
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel();

        internal aboutForm(RegistratorInfo AInfo)
        {
            // Registered is checked first, so an unregistered product shows "not registered"
            // whatever Activated says. A registered, activated product shows, for example,
            // "Version 2.0 (registered)".
            string state = AInfo.Registered ? (AInfo.Activated ? "registered" : "registered, not activated") : "not registered";
            Text = "About " + AInfo.ProductName;
            panel.FlowDirection = FlowDirection.TopDown;
            panel.Dock = DockStyle.Fill;
            panel.AutoSize = true;
            panel.Controls.Add(new Label { Text = AInfo.ProductName, AutoSize = true });
            panel.Controls.Add(new Label { Text = "Version " + AInfo.Version + " (" + state + ")", AutoSize = true });
            AddLink("Home page", delegate { Process.Start(AInfo.HomePage); });
            AddLink("Buy now", delegate { Process.Start(AInfo.PurchasePage); });
            AddLink("Contact support", delegate { Process.Start(AInfo.SupportMail); });
            AddLink("Help", delegate { adxHtmlHelp.ShowHelp(AInfo.HelpFile, ""); });
            // Clicking OK closes the form and gives DialogResult.OK to the code that showed it; as
            // the AcceptButton, it is also pressed by Enter.
            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
            panel.Controls.Add(okButton);
            AcceptButton = okButton;
            Controls.Add(panel);
            AutoSize = true;
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Links are added in call order below the two labels: home page, purchase page, support
        /// mail and help.
        /// </summary>
        private void AddLink(string AText, LinkLabelLinkClickedEventHandler AOpen)
        {
            LinkLabel link = new LinkLabel { Text = AText, AutoSize = true };
            link.LinkClicked += AOpen;
            panel.Controls.Add(link);
        }
    }
}
