/*
 * Stores three add-in settings as named values under one registry key of the current user. Each
 * getter opens that key read-only for that call alone and returns the given default when the key
 * or the value is missing. Each setter creates the key if needed before writing.
 */
using System;
using Microsoft.Win32;

namespace ObroVik.AddIns.ValuesConverter
{
    /// <summary>
    /// The add-in's settings, kept under the given key of HKEY_CURRENT_USER so that they survive a
    /// restart.
    /// </summary>
    public class adxRegistry
    {
        private readonly string key;

        public adxRegistry(string AKey)
        {
            key = AKey;
        }

        #region Settings

        public string ActiveMeasurement
        {
            get { return (string)Read("ActiveMeasurement", ""); }
            set { Write("ActiveMeasurement", value); }
        }

        public bool PanelVisible
        {
            // A bool is written as the text "True" or "False", which Convert.ToBoolean turns back
            // into a bool.
            get { return Convert.ToBoolean(Read("PanelVisible", false)); }
            set { Write("PanelVisible", value); }
        }

        public bool FirstStart
        {
            get { return Convert.ToBoolean(Read("FirstStart", true)); }
            set { Write("FirstStart", value); }
        }

        #endregion

        private object Read(string AName, object ADefault)
        {
            using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(key))
            {
                return registryKey == null ? ADefault : registryKey.GetValue(AName, ADefault);
            }
        }

        private void Write(string AName, object AValue)
        {
            using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(key))
            {
                registryKey.SetValue(AName, AValue);
            }
        }
    }
}
