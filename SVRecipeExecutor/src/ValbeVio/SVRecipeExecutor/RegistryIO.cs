/*
 * Stores and reads per-user settings under one HKEY_CURRENT_USER subkey whose path is built from
 * the product company name. Both write overloads open the subkey writable, create it when it is
 * absent, store the value and close it; reading opens it read-only and converts whatever is stored
 * to a string. Deleting removes the whole subkey tree.
 */
using Microsoft.Win32;
using ValbeVio.MainGUI;
using System;
using System.Windows.Forms;

namespace ValbeVio.SVRecipeExecutor
{
    public static class RegistryIO
    {
        public static string RERegistryPath = @"Software\" + GlobalInfo.ProductCompany + @"\HaspCheck";

        public static bool WriteRegistryKey(string key, string val)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(RERegistryPath, true);

            if (rk == null)
                rk = Registry.CurrentUser.CreateSubKey(RERegistryPath);

            if (rk == null)
            {
                // A subkey that can be neither opened nor created is reported in a message box and
                // by returning false.
                System.Windows.Forms.MessageBox.Show("ERROR reading registry");
                return false;
            }

            rk.SetValue(key, val);
            rk.Close();

            return true;
        }
        /// <summary>
        /// Differs from the string overload only in the type of value that SetValue stores.
        /// </summary>
        public static bool WriteRegistryKey(string key, int val)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(RERegistryPath, true);

            if (rk == null)
                rk = Registry.CurrentUser.CreateSubKey(RERegistryPath);

            if (rk == null)
            {
                System.Windows.Forms.MessageBox.Show("ERROR reading registry");
                return false;
            }

            rk.SetValue(key, val);
            rk.Close();

            return true;
        }
        /// <summary>
        /// Returns false only when the subkey is missing; a missing value still returns true, with
        /// valString left null.
        /// </summary>
        public static bool ReadRegistryKey(string key, out string valString)
        {
            valString = null;
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(RERegistryPath, false);

            if (rk == null)
            {
                return false;
            }

            object val = rk.GetValue(key);
            if (val != null)
                valString = val.ToString();
           
            rk.Close();

            return true;
        }

        public static bool DeleteRegistry()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(RERegistryPath, false);

            // Nothing to delete counts as success, and a failed delete returns false instead of
            // throwing.
            if (rk == null)
                return true;

            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(RERegistryPath);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
