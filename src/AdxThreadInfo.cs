/*
 * Wraps a COM object created at construction and exposes its registration state, plus about, trial
 * and support-mail helpers built on it. The constructor creates the object and calls Method1 with
 * fixed strings only when creation succeeds. If creation fails, the user sees an error box and the
 * field stays null, so every property falls back to false or zero. The forms get the same object
 * through RegistratorInfo, along with a generated support mail link. Dispose calls Method3 and
 * then releases the COM reference, so it must come after all other use.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using AdxVCThread;
using ObroVik.AddIns.Common.XL;
using ObroVik.AddIns.Common.Windows;
using ObroVik.AddIns.Common;
using ObroVik.AddIns.Templates;
using Office = Microsoft.Office.Core;

namespace ObroVik.AddIns.ValuesConverter
{
	#region Structure for works with adxthread
	//the structure is used to hide the complexity of using RegistrationInfo
	// structure storing info about registration in all application threads
	// and processes
	// inherits IDisposable
	internal class AdxThreadInfo : IDisposable
	{
		// reference to created VC++ app object
		private VCThreadClass appObject;
        /// <summary>
        /// Null when creation failed, so callers must check it before use.
        /// </summary>
        internal VCThreadClass AppObject {
            get {
                return appObject;
            }
        }

		#region Constructor
		// on creation creates instance of VC++ app and sets necessary parameters
		internal AdxThreadInfo()
		{
			// A failure to create the object is reported to the user instead of thrown, so the
			// properties below return their defaults.
			try
			{
				appObject = new VCThreadClass();
			}
			catch
			{
                MessageBox.Show(Consts.msgAdxThreadError, "Measurement Units Converter for Microsoft Excel",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                appObject = null;
			}

			// if succeded - set application parameters
			if (appObject != null)
				appObject.Method1("Add-in Express\\Measurement Units Converter", "EMUC2");

		}
		#endregion

		#region Class members
		#region ActivatedVersion
		// determines whether activated version installed or not
		internal bool ActivatedVersion
		{
			get
			{
				if (appObject != null)
					return appObject.Property4;

				return false;
			}
		}
		#endregion

		#region RegisteredVersion
		// determines whether registered version installed or not
		internal bool RegisteredVersion
		{
			get
			{
				if (appObject != null)
					return appObject.Property3;

				return false;
			}
		}
		#endregion

		#region TrialDays Property
		// returns trial period days
		internal int TrialDays
		{
			get
			{
				// Zero when no object exists, the same fallback as the two flags above.
				if (appObject != null)
				{
					return appObject.Property7;
				}
				else
					return 0;
			}
		}
		#endregion
		#endregion

		#region IDisposable methods
		void IDisposable.Dispose()
		{
			// Method3 has to run before ReleaseComObject, because the wrapper cannot be called
			// once it has been released.
			if (appObject != null)
			{
				appObject.Method3();
				Marshal.ReleaseComObject(appObject);
			}
		}
		#endregion



        /// <summary>
        /// Builds a mailto link whose subject and body are each escaped with Uri.EscapeUriString.
        /// The subject holds the product name, the assembly version with a suffix looked up in
        /// Consts.RegSuffixes by the activated flag, and Excel's product version.
        /// </summary>
        internal string GenerateSupportMail() {
            string subjectProductName = "IxneNex.com Measurement Units Converter for Microsoft Excel";
            Assembly CurrAsm = Assembly.GetExecutingAssembly();
            string version = CurrAsm.GetName().Version.ToString();
            // Read once so the subject and the body use the same suffix.
            bool av = this.ActivatedVersion;
            // The body adds Excel's product name, a 64-bit marker, its version and service pack,
            // then "MUI Pack " when the install language ID differs from the UI one. It ends with
            // Excel's culture, the OS version string and the user's default locale name.
            return string.Format("mailto:{0}?subject={1}&body={2}",
            "support@units-converter.example",
            Uri.EscapeUriString(string.Format("{0} version {1}/{2}", subjectProductName, version + Consts.RegSuffixes[av], adxExcelUtils.Application.ProductVersion)),
            Uri.EscapeUriString(string.Format("{0} ({1})\n{2}{3} ({4}) {5}, {6}Locale - {7}\n{8}, User locale - {9}",
            subjectProductName,
            version + Consts.RegSuffixes[av],
            adxExcelUtils.Application.ProductName,
            adxExcelUtils.Application.Is64bit ? " 64-bit" : string.Empty,
            adxExcelUtils.Application.ProductVersion,
            adxExcelUtils.Application.ProductServicePack,
            adxExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(Office.MsoAppLanguageID.msoLanguageIDInstall) != adxExcelUtils.Application.excelApp.LanguageSettings.get_LanguageID(Office.MsoAppLanguageID.msoLanguageIDUI) ? "MUI Pack " : string.Empty,
            adxExcelUtils.Application.excelCulture.EnglishName,
            System.Environment.OSVersion.VersionString,
            new System.Globalization.CultureInfo(WinAPI.GetUserDefaultLCID()).EnglishName)));
        }


        /// <summary>
        /// Packs product strings, the support link, the assembly version, the help file and the COM
        /// object into RegistratorInfo, then shows the about dialog modally and returns its result.
        /// </summary>
        internal DialogResult ShowAboutForm(bool firstStart) {
            Assembly CurrAsm = Assembly.GetExecutingAssembly();
            string version = CurrAsm.GetName().Version.ToString();


            RegistratorInfo regInfo = new RegistratorInfo("IxneNex.com Measurement Units Converter for Microsoft Excel", GenerateSupportMail(),
                "http://www.units-converter.example/excel-convert-measurement-units/index.php",
                "http://www.units-converter.example/purchase/index.php?r1=purchase&r2=valuesconverter&r3=about",
                version, Consts.HelpFilename, this.appObject);

            ObroVik.AddIns.Templates.aboutForm about = new ObroVik.AddIns.Templates.aboutForm(regInfo);
            DialogResult result = about.ShowDialog();
            return result;
        }


        /// <summary>
        /// Follows the same steps as the other overload and shows the same dialog.
        /// </summary>
        internal DialogResult ShowAboutForm(System.Windows.Forms.Control centerInControl) {
            Assembly CurrAsm = Assembly.GetExecutingAssembly();
            string version = CurrAsm.GetName().Version.ToString();
            RegistratorInfo regInfo = new RegistratorInfo("IxneNex.com Measurement Units Converter for Microsoft Excel", GenerateSupportMail(),
                "http://www.units-converter.example/excel-convert-measurement-units/index.php",
                "http://www.units-converter.example/purchase/index.php?r1=purchase&r2=valuesconverter&r3=about",
                version, Consts.HelpFilename, this.appObject);

            ObroVik.AddIns.Templates.aboutForm about = new ObroVik.AddIns.Templates.aboutForm(regInfo);
            DialogResult result = about.ShowDialog();
            return result;
        }

        /// <summary>
        /// Where the about forms pass the assembly version, this passes a fixed identifier string
        /// instead, then shows the trial dialog modally.
        /// </summary>
        internal DialogResult ShowTrialForm()
        {
            RegistratorInfo regInfo = new RegistratorInfo("IxneNex.com Measurement Units Converter for Microsoft Excel", GenerateSupportMail(),
                "http://www.units-converter.example/excel-convert-measurement-units/index.php",
                "http://www.units-converter.example/purchase/index.php?r1=purchase&r2=valuesconverter&r3=about",
                "{7F6B9DBF-90E9-4BD3-AAA7-5F9163BCCB43}", Consts.HelpFilename, this.appObject);
            trialForm dlgTrial = new trialForm(regInfo);
            DialogResult result = dlgTrial.ShowDialog();
            return result;
        }
	}
	#endregion
}
