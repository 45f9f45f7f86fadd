/*
 * Builds the folder paths the application stores data in. The three app-data properties take the
 * per-product folders that Windows Forms reports, which end in a version segment, and return their
 * parent. For example, ...\Company\Product\<version> becomes ...\Company\Product, so the same
 * folder is used across versions.
 */
using System;
using System.IO;

using System.Windows.Forms;

namespace SYLELIN.Utility
{
    public static class Paths
    {
        public static string CommonAppDataPath
        {
            get
            {
                return Directory.GetParent(Application.CommonAppDataPath).ToString();
            }
        }

        public static string UserAppDataPath
        {
            get
            {
                return Directory.GetParent(Application.UserAppDataPath).ToString();
            }
        }

        public static string LocalUserAppDataPath
        {
            get
            {
                return Directory.GetParent(Application.LocalUserAppDataPath).ToString();
            }
        }

        public static string MyDocumentsPath
        {
            get
            {
                //Get the Folderpath for MyDocuments and append the Company and Product
                var appPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                appPath = Path.Combine(appPath, Application.CompanyName);
                appPath = Path.Combine(appPath, Application.ProductName);

                //Create the Path if it doesn't already exist
                if (!Directory.Exists(appPath))
                {
                    // MyDocumentsPath creates Documents\<company>\<product> on any read where it
                    // is missing, so callers can write to the returned folder at once.
                    Directory.CreateDirectory(appPath);
                }

                return appPath;
            }
        }

        public static string MyDesktopPath
        {
            get
            {
                return System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
        }
    }
}
