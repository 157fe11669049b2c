using System;
using System.Collections.Generic;
using System.IO;

namespace ObroVik.AddIns.ValuesConverter
{
    internal static class Consts
    {
        #region Unit captions

        // The brackets around a unit's system in the combo-box captions, as in "Gallon (US)".
        internal const string classDelimiterStart = " (";
        internal const string classDelimiterEnd = ")";

        #endregion

        #region Files

        // The add-in's own folder, where its unit catalogue (Data) and help file lie; CodeBase, as
        // the loaded assembly may be a shadow copy.
        internal static readonly string ProductDirectory = Path.GetDirectoryName(new Uri(typeof(Consts).Assembly.CodeBase).LocalPath);
        internal static readonly string HelpFilename = Path.Combine(ProductDirectory, "help.chm");

        #endregion

        #region Messages

        internal const string msgAdxThreadError = "The licence component of Measurement Units Converter for Microsoft Excel cannot be started. Please reinstall the add-in.";

        // Put after the version in the support mail, by the activated flag.
        internal static readonly Dictionary<bool, string> RegSuffixes = new Dictionary<bool, string> { { false, " (trial)" }, { true, " (activated)" } };

        #endregion
    }
}
