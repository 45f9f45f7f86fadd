namespace Sylelin.Networking.Gateway
{
    using System;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// NIM configuration read from config.xml beside the executable. Relative Java paths are
    /// rewritten to absolute ones on load, and saves go to NimConfig.xml under the common data
    /// path.
    /// </summary>
    public class NimConfig : BaseConfigData
    {

        #region Tags

        // Java Home
        private const string TagJavaHome = "//nim:config/nim:NIM-JNI-LU/nim:java-home";

        // Java VM Args
        private const string TagJavaVmArgs = "//nim:config/nim:NIM-JNI-LU/nim:java-vm-args";

        // Java class path string
        private const string JavaClassPathLeft = "-Djava.class.path=";

        // Java log folder string
        private const string JavaLogFolderLeft = "-Dnim.logfolder=";

        #endregion

        #region Nim Configuration

        // Copy of the configuration file from the installation directory
        private const string INITIAL_NIM_CONFIG = "config.xml";

        // Configuration file used at runtime.  Saved to Programdata folder
        private const string WORKING_NIM_CONFIG = "NimConfig.xml";
        #endregion

        #region Static Methods

        // Full path of the NIM configuration file shipped with the installation
        private static readonly string _originalConfigPath;

        // Full path of the NIM configuration file used at runtime
        private static readonly string _workingConfigPath;

        // Folder of the installed gateway files; Application.StartupPath is mono-service's folder under mono-service.
        private static readonly string StartupPath = Path.GetDirectoryName(typeof(NimConfig).Assembly.Location);

        static NimConfig()
        {
            // Get the path of the original NIM configuration 
            _originalConfigPath = System.IO.Path.Combine(StartupPath, INITIAL_NIM_CONFIG);

            // Get the complete path for the working NIM configuration
            _workingConfigPath = System.IO.Path.Combine(Sylelin.Networking.Gateway.CommonValues.CommonDataPath, WORKING_NIM_CONFIG);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Loads the installed file, then rewrites directories in memory only. The original file is
        /// never written by Save().
        /// </summary>
        public NimConfig()
            : base(NimConfig._originalConfigPath)
        {
            this.Load();
            CorrectNimDirectories();
        }

        #endregion

        #region Properties

        public static string WorkingConfigPath
        {
            get { return NimConfig._workingConfigPath; }
        }

        #endregion

        #region Save

        /// <summary>
        /// Always writes to the working path, so the shipped config.xml stays untouched.
        /// </summary>
        public override bool Save()
        {
            return this.Save(NimConfig._workingConfigPath);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Failures are logged and swallowed, which can leave the config partly corrected.
        /// </summary>
        private void CorrectNimDirectories()
        {
            try
            {
                CorrectJavaHome();
                CorrectJavaVmArgs();
            }
            catch (System.Exception exc)
            {
                SYLELIN.Utility.Logging.Logger.Log.Error("Cannot update the NIM java and log directories.", exc);
            }
        }

        /// <summary>
        /// Assumes java-home is stored relative to the startup folder. An already absolute value is
        /// kept as is, because Path.Combine returns the second path when it is rooted.
        /// </summary>
        private void CorrectJavaHome()
        {
            // Java Home
            XmlNode dataNode = _doc.SelectSingleNode(TagJavaHome, _namespace);
            if (dataNode != null)
            {
                string java_home = Path.Combine(StartupPath, dataNode.InnerText);
                dataNode.InnerText = java_home;
            }
        }

        /// <summary>
        /// Only arguments containing the log-folder or class-path prefix are rewritten. The log
        /// folder is forced to NimLog under the common data path.
        /// </summary>
        private void CorrectJavaVmArgs()
        {
            // Java VM Args
            XmlNode vmaNode = _doc.SelectSingleNode(TagJavaVmArgs, _namespace);
            if (vmaNode != null)
            {
                // for each argument in the NIM's java-vm-args configuration section,
                // we will check if it must be corrected
                foreach (XmlNode item in vmaNode.ChildNodes)
                {
                    // Fix Java log folder
                    if (item.InnerText.Contains(NimConfig.JavaLogFolderLeft))
                    {
                        // it defines a java log folder within the common data directory
                        item.InnerText = NimConfig.JavaLogFolderLeft + System.IO.Path.Combine(Sylelin.Networking.Gateway.CommonValues.CommonDataPath, "NimLog");
                    }
                    // Fix Java class path
                    else if (item.InnerText.Contains(NimConfig.JavaClassPathLeft))
                    {
                        // it defines the Java class path
                        this.CorrectJavaClassPath(item);
                    }
                }
            }
        }

        /// <summary>
        /// Makes each ';'-separated class-path entry absolute under the startup folder and drops
        /// empty entries. Example: "-Djava.class.path=a.jar;lib\b.jar" becomes
        /// "-Djava.class.path=&lt;startup&gt;\a.jar;&lt;startup&gt;\lib\b.jar".
        /// </summary>
        private void CorrectJavaClassPath(XmlNode vma)
        {
            // extract the value string of Java class path configuration
            string classPathString = vma.InnerText.Remove(0, JavaClassPathLeft.Length);
            // create an array of path entities
            string[] entities = classPathString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // create a StringBuilder that will be used to create the new
            // Java class path configuration string
            StringBuilder sb = new StringBuilder(NimConfig.JavaClassPathLeft);
            for (int i = 0; i < entities.Length; i++ )
            {
                // for each entity, append the full path
                sb.Append(Path.Combine(StartupPath, entities[i]));
                sb.Append(';');
            }

            // Removes the separator left after the last entry.
            vma.InnerText = sb.ToString().TrimEnd(';');
        }

        #endregion       
    }
}
