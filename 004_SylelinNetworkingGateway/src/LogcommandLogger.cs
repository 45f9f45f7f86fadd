/*
 * Appends user messages as lines to UserLogs\UserLog.txt under the common application data folder.
 * It writes through one writer opened when the class is first used and kept open for the rest of
 * the process.
 */
namespace Sylelin.Networking.Gateway
{
    using System;
    using System.IO;
    using SYLELIN.Utility;
    
    public static class LogcommandLogger
    {
        private const long DEFAULT_FILE_LEN_THRESHOLD = 5242000L; // Default threshold 5 MB

        private const String USER_LOG_FILE_NAME = @"UserLogs\UserLog.txt";
        
        static StreamWriter _logger;
        static object _theLock;
        static LogcommandLogger()
        {
            _theLock = new Object();
            string path = System.IO.Path.Combine(Paths.CommonAppDataPath, USER_LOG_FILE_NAME);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            _logger = new StreamWriter(path, true);
        }

        public static void LogUserMessage(string message)
        {
            // The lock serializes concurrent callers, and flushing after each line puts the text
            // in the file at once.
            lock(_theLock) 
            {
                _logger.WriteLine(message);
                _logger.Flush();
            }
        }

    }
}
