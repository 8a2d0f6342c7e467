/*
 * Reads the global serial number from the local machine hive, trying the 64-bit registry view
 * before the 32-bit one, and returns an empty string when neither view holds the value.
 */
using Microsoft.Win32;

namespace Advise.Common
{
    public class Registry
    {
        public static string SerialNumber
        {
            get
            {
                string sRetVal = string.Empty;
                string buf64 = string.Empty;
                string buf32 = string.Empty;

                RegistryKey rk64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                rk64 = rk64.OpenSubKey(@"Software\TORBETOR Broadcast Equipment\Common");

                // A missing subkey or a missing value in the 64-bit view falls through to the same
                // lookup in the 32-bit view.
                if (rk64 != null && rk64.GetValue("Global Serial Number") != null)
                {
                    buf64 = rk64.GetValue("Global Serial Number").ToString();
                    sRetVal = buf64;
                    return sRetVal;
                }

                RegistryKey rk32 = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                rk32 = rk32.OpenSubKey(@"Software\TORBETOR Broadcast Equipment\Common");
                if (rk32 != null && rk32.GetValue("Global Serial Number") != null)
                {
                    buf32 = rk32.GetValue("Global Serial Number").ToString();
                    sRetVal = buf32;
                    return sRetVal;
                }

                // Reached only when both views lack the subkey or the value.
                return sRetVal;
            }
        }
    }
}
