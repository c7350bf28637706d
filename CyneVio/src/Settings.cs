/*
 * Keeps application options in a hashtable that mirrors the appSettings section of the
 * executable's config file, with values encrypted on disk and decrypted in memory. LoadAppConfig
 * replaces the table's contents with decrypted config values. The Get, Set and Delete methods act
 * only on the table until SaveAppConfig encrypts each entry and writes it back one key at a time.
 * DeleteOption does not remove a key from the file. CheckLicense validates a key against the
 * product ID and this machine's OS serial number.
 */
namespace CyneVio
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Xml;
    using System.Management;
    using BBDSLicensePlatform;
    using EWS_Capture_Processor;

    public static class Settings
    {
        public static Hashtable Options = new Hashtable();

        public static void DeleteOption(string option)
        {
            Options.Remove(option);
        }

        public static void SetOption(string option, string value)
        {
            if (Options.ContainsKey(option))
                Options[option] = value;
            else
                Options.Add(option, value);
        }

        /// <summary>
        /// A missing option returns an empty string, so callers cannot tell it apart from an option
        /// stored as empty.
        /// </summary>
        public static string GetOption(string option)
        {
            if (Options.ContainsKey(option))
                return Options[option].ToString();
            else
                return "";
        }

        public static void LoadAppConfig()
        {
            Options.Clear();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

            Configuration configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Keys come from the opened file, but values are read through
            // ConfigurationManager.AppSettings, which UpdateAppConfig refreshes after each save.
            foreach (string key in configuration.AppSettings.Settings.AllKeys)
                Options.Add(key, Encryption.DecryptString(System.Configuration.ConfigurationManager.AppSettings[key]));
        }

        /// <summary>
        /// Save App Config
        /// </summary>
        public static void SaveAppConfig()
        {
            // Loops over a copied list of keys rather than the live hashtable key collection.
            foreach (string key in Options.Keys.Cast<object>().ToList())
            {
                UpdateAppConfig(key, Encryption.EncryptString((string)Options[key]));
            }
        }

        /// <summary>
        /// Update AppConfig
        /// </summary>
        public static void UpdateAppConfig(string appSetting, string newValue)
        {
            Configuration configuration =
            ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // Removing first makes Add replace an existing value instead of appending to it.
            configuration.AppSettings.Settings.Remove(appSetting);
            configuration.AppSettings.Settings.Add(appSetting, newValue);
            configuration.Save(ConfigurationSaveMode.Modified, true);
            ConfigurationManager.RefreshSection("appSettings");
        }
        public static ValidLicense CheckLicense(string key)
        {
            using (License license = new License())
            {
                // Reads the serial number of the single Win32_OperatingSystem instance through WMI
                // and uses it as the machine identifier.
                var moStrings = new ManagementObject(@"Win32_OperatingSystem=@");
                string uniqueID = (string)moStrings["SerialNumber"];

                ValidLicense v = license.ValidateLicense(ProductLicense.ProductID, uniqueID, key);
                license.Dispose();

                return v;                
            }
        }
    }
}
