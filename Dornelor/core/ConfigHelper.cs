/*
 * Reads and rewrites appSettings entries in the running executable's config file.
 */
using System.Configuration;
using System.Windows;
using System.Windows.Forms;


namespace Dornelor
{
    public class ConfigHelper
    {
        public static string GetAppSettings(string strKey)
        {
            Configuration cfa = ConfigurationManager.OpenExeConfiguration(System.Windows.Forms.Application.ExecutablePath);
            string[] akeys = cfa.AppSettings.Settings.AllKeys;
            // The key list is scanned first, so a missing key returns null instead of reaching the
            // indexer and its .Value.
            foreach (string str in akeys)
            {
                if (str == strKey)
                {
                    return cfa.AppSettings.Settings[strKey].Value;
                }
            }
            return null;
        }
        /// <summary>
        /// 修改指定Key的Values
        /// </summary>
        /// <param name="keyName">Key Name</param>
        /// <param name="newKeyValue">Key Values</param>
        public static void ModifyAppSettings(string keyName, string newKeyValue)
        {
            Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key must already exist in appSettings, because the indexer yields no element for
            // a new key.
            cfa.AppSettings.Settings[keyName].Value = newKeyValue;
            cfa.Save(ConfigurationSaveMode.Modified);
            // Saving writes the file, but ConfigurationManager keeps cached values until this
            // refresh lets later reads see the new one.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
