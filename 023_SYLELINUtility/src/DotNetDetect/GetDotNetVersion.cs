/*
 * Reads the .NET Framework 4.x "Release" number from the 32-bit view of the local machine registry
 * and turns it into a readable version sentence. The public method opens the key and passes the
 * number to a private lookup that maps it to a version name. Every exception is caught and
 * returned as a failure message, so callers always get a string.
 */
using System;
using Microsoft.Win32;

namespace SYLELIN.Utility.DotNetDetect
{
    /// <summary>
    /// Helper class to detect dot net version
    /// </summary>
    public static class GetDotNetVersion
    {
        /// <summary>
        /// Returns a string based on the dot net version 
        /// </summary>
        public static string Get45PlusFromRegistry()
        {
            // Reused by the missing-key branch and by every catch block.
            const string failStr = ".NET Framework Version 4.5 or later is not detected.";

            string result;
            try
            {
#pragma warning disable S3244 // this is a merge of files in official SImode which was microsoft code iteslf. so left as is.
#pragma warning disable S3649 // this is a merge of files in official SImode which was microsoft code iteslf. so left as is.
#pragma warning disable S2589 // this is a merge of files in official SImode which was microsoft code iteslf. so left as is.
                // OpenSubKey returns null when the key is absent, which the null check below turns
                // into the failure text.
                using (var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).
                    OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                {
                    // Both checks are needed before the cast. A value that is not an integer makes
                    // the cast throw, and the generic catch handles it. Example: Release 394802
                    // gives ".NET Framework Version: 4.6.2".
                    result = (ndpKey != null && ndpKey.GetValue("Release") != null)
                        ? string.Format("{0}: {1}", ".NET Framework Version",
                            CheckFor45PlusVersion((int) ndpKey.GetValue("Release")))
                        : failStr;
                }
#pragma warning restore S2589
#pragma warning restore S3649
#pragma warning restore S3244
            }
            catch(System.Security.SecurityException ex)
            {
                result = string.Format("{0}: {1} : {2}", "SecurityException", failStr, ex.Message);
            }
            catch(UnauthorizedAccessException ex)
            {
                result = string.Format("{0}: {1} : {2}", "UnauthorizedAccessException", failStr, ex.Message);
            }
            catch (Exception ex)
            {
                result = string.Format("{0}: {1} : {2}", "Exception: ", failStr, ex.Message);
            }
            return result;
        }

        // Checking the version using >= enables forward compatibility.
        private static string CheckFor45PlusVersion(int releaseKey)
        {
#pragma warning disable S3358 // this is a merge of files in official SImode which was microsoft code iteslf. so left as is.
            // Thresholds run from highest to lowest, so the first match wins. Example: 394900
            // fails 461308 and 460798, then matches 394802 and gives "4.6.2". Anything below
            // 378389 gets the fallback text, which the caller still prefixes.
            return (releaseKey >= 461308) ? "4.7.1 or later" :
                   (releaseKey >= 460798) ? "4.7" :
                   (releaseKey >= 394802) ? "4.6.2" :
                   (releaseKey >= 394254) ? "4.6.1" :
                   (releaseKey >= 393295) ? "4.6" :
                   (releaseKey >= 379893) ? "4.5.2" :
                   (releaseKey >= 378675) ? "4.5.1" :
                   (releaseKey >= 378389) ? "4.5" :
                   "No 4.5 or later version detected";
#pragma warning restore S3358
        }
    }
}
