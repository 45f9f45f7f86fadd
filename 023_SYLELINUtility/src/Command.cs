/*
 * Runs shell commands through CMD.EXE with no window and no redirected streams, and kills the
 * process if it outlasts the given wait. XCopy builds an XCOPY command line and passes it through
 * the same runner.
 */
using System;
using System.Diagnostics;

namespace SYLELIN.Utility
{
    public static class Command
    {

        public static bool RunCommand(string commandLine, int waitPeriodMs)
        {
            bool startedSuccessfully = true;

            using(Process cmdProcess = new Process())
            {
                ProcessStartInfo cmdStartInfo = new ProcessStartInfo();
                cmdStartInfo.FileName = @"CMD.EXE";
                cmdStartInfo.RedirectStandardError = false;
                cmdStartInfo.RedirectStandardOutput = false;
                cmdStartInfo.RedirectStandardInput = false;
                cmdStartInfo.UseShellExecute = false;
                cmdStartInfo.CreateNoWindow = true;
                cmdProcess.EnableRaisingEvents = true;

                // /D skips AutoRun commands, and /C makes the shell exit once the command
                // finishes.
                cmdStartInfo.Arguments = @"/D /C " + commandLine;
                cmdProcess.StartInfo = cmdStartInfo;
                cmdProcess.Start();
                cmdProcess.WaitForExit( waitPeriodMs );

                // The result only says whether the process ended within the wait; the command's
                // exit code is never checked.
                if( !cmdProcess.HasExited )
                {
                    cmdProcess.Kill();
                    startedSuccessfully = false;
                }
            }

            return startedSuccessfully;
        }

        public static bool XCopy( string sourceFiles, string destinationFiles, string arguments, int timeoutMs )
        {
            bool ret = false;

            if( string.IsNullOrEmpty( sourceFiles ) || string.IsNullOrEmpty( destinationFiles ) )
            {
                throw new ArgumentException();
            }

            if( timeoutMs < 1000 )
                throw new ArgumentException();

            // Quotes are stripped from both paths before each one is wrapped in quotes, while
            // arguments is inserted as given.
            string command = "XCOPY " + arguments + " \"" + sourceFiles.Replace( "\"", "" ) + "\" \"" + destinationFiles.Replace( "\"", "" ) + "\"";

            ret = RunCommand( command, timeoutMs );

            return ret;
        }
    }
}
