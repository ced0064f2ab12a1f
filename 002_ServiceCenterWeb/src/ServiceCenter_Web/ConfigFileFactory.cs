/*
 * Edits the CustomerSettings section of the site root's web.config, which is read as an
 * AppSettingsSection. An instance opens the configuration once in its constructor.
 * UpdateParameterValue changes settings only in memory, and CommitChanges writes them, so updates
 * must come before the commit. The static methods reopen the file on each call to read or toggle
 * the section's protection with the DPAPI provider. Every write goes through Save, which puts the
 * file's earlier text back when saving fails. Errors are rethrown with the type and method name
 * prefixed.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Web.Configuration;

namespace ServiceCenter_Web
{
    /// <summary>
    /// Writes the CustomerSettings section of the site's web.config.
    /// </summary>
    public class ConfigFileFactory
    {
        /// <summary>
        /// Section name shared by the instance and static members.
        /// </summary>
        private const string SectionName = "CustomerSettings";

        /// <summary>
        /// Both come from the same Configuration object, so section edits are written when config
        /// is saved.
        /// </summary>
        private readonly Configuration config;
        private readonly AppSettingsSection section;

        public ConfigFileFactory()
        {
            try
            {
                config = WebConfigurationManager.OpenWebConfiguration("~");
                // The CustomerSettings section must exist and be an AppSettingsSection. Otherwise
                // the cast throws here, or section stays null and UpdateParameterValue fails.
                section = (AppSettingsSection)config.GetSection(SectionName);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Sets a setting (added when it is missing); written by CommitChanges
        /// </summary>
        public void UpdateParameterValue(string name, string value)
        {
            // The indexer gives null for a missing key, so a new name is added and an existing one
            // is overwritten. Calling twice with the same name keeps the last value.
            if (section.Settings[name] != null)
            {
                section.Settings[name].Value = value;
            }
            else
            {
                section.Settings.Add(name, value);
            }
        }

        public void CommitChanges()
        {
            try
            {
                // Nothing reaches the file until this call. Earlier UpdateParameterValue calls
                // live only in config.
                Save(config);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        public static bool IsCustomerSettingsEncrypted()
        {
            try
            {
                Configuration rootConfig = WebConfigurationManager.OpenWebConfiguration("~");
                // Reopens the file each time, so the result reflects the current file, not an
                // instance's unsaved state.
                return rootConfig.GetSection(SectionName).SectionInformation.IsProtected;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Protects (encrypt = true) or unprotects the CustomerSettings section
        /// </summary>
        public static void EncryptDecryptConfig(bool encrypt)
        {
            try
            {
                Configuration rootConfig = WebConfigurationManager.OpenWebConfiguration("~");
                ConfigurationSection customerSection = rootConfig.GetSection(SectionName);
                // The section is changed only when its state differs from the one requested.
                // Asking for the current state changes nothing but still saves.
                if (encrypt && !customerSection.SectionInformation.IsProtected)
                {
                    // ForceSave makes the Modified-mode save write the section even though none of
                    // its values changed.
                    customerSection.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    customerSection.SectionInformation.ForceSave = true;
                }
                else if (!encrypt && customerSection.SectionInformation.IsProtected)
                {
                    customerSection.SectionInformation.UnprotectSection();
                    customerSection.SectionInformation.ForceSave = true;
                }
                Save(rootConfig);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("{0}.{1}: {2}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, ex.Message));
            }
        }

        /// <summary>
        /// Saves the configuration file. Mono leaves out the appSettings section unless its values were set, and
        /// writes a broken file when it cannot save a protected section: the file is then put back as it was.
        /// </summary>
        private static void Save(Configuration configuration)
        {
            // The file's text is snapshotted before anything is written, so it can be restored.
            string original = System.IO.File.ReadAllText(configuration.FilePath);
            try
            {
                // Assigning each value to itself marks the element as modified, which makes the
                // Modified-mode save include appSettings.
                foreach (KeyValueConfigurationElement setting in configuration.AppSettings.Settings)
                {
                    setting.Value = setting.Value;
                }
                configuration.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception)
            {
                // Restores the snapshot, then rethrows so the caller's catch wraps the error.
                System.IO.File.WriteAllText(configuration.FilePath, original);
                throw;
            }
        }
    }
}
