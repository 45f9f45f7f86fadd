/*
 * Builds WPF images from picture files compiled as resources into this assembly's UI/Images
 * folder, addressed by pack URIs.
 */
#region Using Directive
using System;
using System.Windows.Media.Imaging;
using System.Reflection;
#endregion

namespace SYLELIN.OctEngine.Wcf.Utility.UI
{
    internal static class ImageProvider
    {
        #region Private Methods
        /// <summary>
        /// Get Image from Resource
        /// </summary>
        /// <param name="imageName">Image Name</param>
        /// <returns>Image Data</returns>
        private static BitmapImage GetImage(String imageName)
        {
            // The assembly's simple name is read at run time, so the URI follows any renaming of
            // the assembly.
            String assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            Uri uri = new Uri(String.Format("pack://application:,,,/{0};component/UI/Images/{1}", assemblyName, imageName));

            return new BitmapImage(uri);
        }
        #endregion
    }
}
