/*
 * Bundles the product facts that the About and Trial forms show together with the licence helper,
 * and reads the licence state from that helper on every access.
 */
using AdxVCThread;

namespace ObroVik.AddIns.Templates
{
    /// <summary>
    /// What the About and Trial forms show of a product, with its licence helper (null when the
    /// helper could not be created).
    /// </summary>
    internal class RegistratorInfo
    {
        internal readonly string ProductName;
        internal readonly string SupportMail;
        internal readonly string HomePage;
        internal readonly string PurchasePage;
        internal readonly string Version;
        internal readonly string HelpFile;
        internal readonly VCThreadClass Helper;

        internal RegistratorInfo(string AProductName, string ASupportMail, string AHomePage, string APurchasePage, string AVersion, string AHelpFile, VCThreadClass AHelper)
        {
            ProductName = AProductName;
            SupportMail = ASupportMail;
            HomePage = AHomePage;
            PurchasePage = APurchasePage;
            Version = AVersion;
            HelpFile = AHelpFile;
            Helper = AHelper;
        }

        #region Licence state

        internal bool Registered
        {
            // Registered and Activated are read separately and are both false without a helper, so
            // a product can show as registered but not activated.
            get { return Helper != null && Helper.Property3; }
        }

        internal bool Activated
        {
            get { return Helper != null && Helper.Property4; }
        }

        internal int TrialDays
        {
            // Zero without a helper, which the trial form shows as an expired trial with Continue
            // disabled.
            get { return Helper != null ? Helper.Property7 : 0; }
        }

        #endregion
    }
}
