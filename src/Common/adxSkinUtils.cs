using System.Windows.Forms;
using ObroVik.MSO;

namespace ObroVik.AddIns.Common
{
    internal static class adxSkinUtils
    {
        // The skin that matches each Office colour scheme; Blue is the add-ins' default skin.
        internal static string GetSkinName(OfficeColorScheme AScheme)
        {
            switch (AScheme)
            {
                case OfficeColorScheme.Silver:
                    return "Office 2007 Silver";
                case OfficeColorScheme.Black:
                    return "Office 2007 Black";
                default:
                    return "Ablebits_Blue1";
            }
        }
    }

    internal static class adxHtmlHelp
    {
        // Opens the help file at the given topic.
        internal static void ShowHelp(string AFileName, string ATopic)
        {
            Help.ShowHelp(null, AFileName, HelpNavigator.Topic, ATopic);
        }
    }
}
