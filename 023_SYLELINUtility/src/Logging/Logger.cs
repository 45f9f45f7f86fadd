/*
 * Sets up and hands out log4net loggers for the application. The static constructor first writes a
 * log4net configuration file under the common application data folder, built from a resource
 * embedded in this assembly. GetLogger configures log4net from that file the first time any logger
 * is requested, then returns the logger with the requested name. The fixed-name properties are
 * shortcuts to GetLogger, so every access goes through the same one-time configuration check.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using log4net;
using log4net.Config;
namespace SYLELIN.Utility.Logging
{
    /// <summary>
    ///  This class  facilitates logging  using  log4net  
    /// </summary>
    public static class Logger
    {
        #region Member Variables

        /// <summary>
        /// Holds the most recently requested logger; in this class its only role is to show that
        /// configuration has already happened.
        /// </summary>
        static ILog _log;
        static readonly string AUDIT_LOGGER;
        #endregion Member Variables


        #region Static Methods

        /// <summary>
        /// Runs before any member of the class is first used, so the configuration file is on disk
        /// before GetLogger reads it.
        /// </summary>
        static Logger()
        {
            AUDIT_LOGGER = "AuditLogging";
          
            //Create a log4net config file in the common appdata directory
            WriteLog4NetConfig();
        }
        #endregion Static Methods


        #region Public Static Properties

        /// <summary>
        /// Wrapper  interface  around  application  specific  logging
        /// </summary>
        public static ILog Log
        {
            get
            {
                return GetLogger("Logging");
            }
        }
        /// <summary>
        /// Special purpose logging destination to be used only  for  tracing data during  development
        /// </summary>
        public static ILog Trace
        {
            get
            {
                return GetLogger("Tracing");
            }
        }
        /// <summary>
        /// Wrapper  interface  around  Windows  event logging
        /// </summary>
        public static ILog EventLog
        {
            get
            {
                return GetLogger("EventLog");
            }
        }

        public static ILog AuditLog
        {
            get
            {
                return GetLogger(AUDIT_LOGGER);
            }
        }


        /// <summary>
        /// Obtain  handle  on specified  logger
        /// </summary>
        /// <param name="loggerName">Name  of  logger  to  retrieve ( should  correspond  to a  named logger  in  the  configuration  file)</param>
        public static ILog GetLogger(string loggerName)
        {
            //Ensure that the logger has been configured before providing the caller with a logger instance
            //The loggers will persist taking all configuration information from the config file 

            //Logging only gets configured once, when logger is first requested.
            //There is no reason to re-read the file as long as it isn't empty.
            //We shall check current loggers rather than looking at file time stamp to avoid getting
            //wiped out of configuration when DMDS gets to customer site and application sets up
            //event log (which triggers an app config change) in its settings module
            if ((_log == null) && (LogManager.GetCurrentLoggers().Length == 0))
            {
                // Configuration happens only when this class has handed out no logger and log4net
                // has no loggers yet; after the first call _log is set, so later calls skip this
                // step.
                XmlConfigurator.Configure(new FileInfo(GetLogConfigurationFilePath()));
            }

            // LogManager returns the same logger for the same name, so repeated reads of the
            // properties above share one logger per name.
            _log = LogManager.GetLogger(loggerName);
            return _log;
        }

        /// <summary>
        /// Write the Log4Net configuration file to the common application data folder
        /// </summary>
        internal static void WriteLog4NetConfig()
        {
            FileInfo fileInfo = new FileInfo(GetLogConfigurationFilePath());
            // An existing file is kept only when the audit log file is also present; otherwise it
            // is deleted and rebuilt from the embedded copy, so every start without an audit log
            // refreshes the configuration.
            if (fileInfo.Exists)
            {
                //Fix TR to delete the config file when using the SIN approach.
                //If SIN is being used then we shouldn't have to check for the audit log file to delete the config file.
                FileInfo fileInfoAudit = new FileInfo(Path.Combine(Paths.CommonAppDataPath, @"Logs\AuditLog.txt"));

                if(fileInfoAudit.Exists)
                {
                    return;
                }

                fileInfo.Delete();
            }

            //Create this file using a hard-coded, embedded copy of the file
            XmlDocument log4NetXmlDocument = new XmlDocument();
            // Load reads from the manifest resource stream, so the name here must match the
            // embedded file's full resource name exactly.
            log4NetXmlDocument.Load(Assembly.GetExecutingAssembly().GetManifestResourceStream("SYLELIN.Utility.Logging.log4net.config"));
            if (fileInfo.DirectoryName != null && !Directory.Exists(fileInfo.DirectoryName))
            {
                Directory.CreateDirectory(fileInfo.DirectoryName);
            }


            StringBuilder newXmlString = new StringBuilder();
            newXmlString.Append(log4NetXmlDocument.InnerXml);
            // Every occurrence of the placeholder text is replaced with the real folder, e.g.
            // {Paths.CommonAppDataPath}\Logs\App.txt becomes X:\Data\Logs\App.txt when
            // CommonAppDataPath is X:\Data.
            newXmlString.Replace("{Paths.CommonAppDataPath}", Paths.CommonAppDataPath);

            // Assigning InnerXml reparses the edited text into the document before it is saved to
            // the same path GetLogger reads from.
            log4NetXmlDocument.InnerXml = newXmlString.ToString();
            log4NetXmlDocument.Save(fileInfo.FullName);
        }

        internal static string GetLogConfigurationFilePath()
        {
            return Path.Combine(Paths.CommonAppDataPath, @"Logs\log4net.config");
        }

       
        #endregion  Public Static Properties
    }
}
