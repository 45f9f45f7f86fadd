/*
 * Writes trace lines filtered by switches named in the application's system.diagnostics
 * configuration, picking the switch by the assembly of the calling code. The switch list is built
 * lazily on the first lookup. Each lookup walks the stack past this class's frames and matches the
 * caller's assembly name against switch names, first exactly and then as a dotted prefix.
 * Exceptions go through a separate switch named TraceException, independent of that list.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;

namespace SYLELIN.Utility
{
    public static class TraceManager
    {
        private static TraceSwitch _switchUnhandledException = new TraceSwitch( @"TraceException", @"" );

        private static List<TraceSwitch> _switches;
        private const int StackDepthToIgnore = 2;

        private static void TraceWriteLine( TraceSwitch traceSwitch, TraceLevel level,
            string category, string message, params object[] parameters )
        {
            // A line is written only when the requested level is not Off and the switch is set to
            // that level or a more verbose one. The category string carries the time, the
            // upper-cased level and the padded category name.
            Trace.WriteLineIf( level != TraceLevel.Off &&
                traceSwitch.Level >= level,
                string.Format( message, parameters ),
                string.Format( "{0:HH:mm:ss.fff}\t{1:7}\t{2,-24}", DateTime.Now, level.ToString().ToUpper(),
                category ) );
        }

        /// <summary>
        /// Returns null when no configured switch matches, and both callers then drop the message
        /// silently.
        /// </summary>
        private static TraceSwitch GetSwitch( Type caller )
        {
            if( _switches == null )
            {
                InitializeTracing();
            }

            // Since this function is always a few stack frames removed from the caller, we need to skip
            // some frames to get to the interesting caller. The constant below represents the stack depth
            // to ignore- the frames in this file and the caller
            StackTrace stackTrace = new StackTrace( StackDepthToIgnore );

            MethodBase callingMethod = null;

            // The first frame whose method belongs to a type other than caller counts as the
            // calling code; for the public WriteLine, caller is TraceManager itself.
            for( int i = 0; i < stackTrace.FrameCount; i++ )
            {
                StackFrame frame = stackTrace.GetFrame( i );

                if( frame.GetMethod().DeclaringType != caller )
                {
                    callingMethod = frame.GetMethod();
                    break;
                }
            }

            // Get the lower case name of the assembly being traced
            string assemblyName = callingMethod.DeclaringType.Assembly.GetName().Name.ToLower();

            // Try for an exact name match
            foreach( TraceSwitch ts in _switches )
            {
                if( String.Compare( assemblyName, ts.DisplayName, true ) == 0 )
                {
                    return ts;
                }
            }

            // Otherwise, look for a switch based on a matching namespace
            foreach( TraceSwitch ts in _switches )
            {
                // For example, a switch named "Sylelin" matches the assembly "sylelin.utility"
                // because the name is lower-cased and a dot is appended, and the dot stops it from
                // matching "sylelinx".
                string assemPrefix = ts.DisplayName.ToLower() + ".";

                // IndexOf == 0 means that the pattern is at the beginning of the string
                if( assemblyName.IndexOf( assemPrefix ) == 0 )
                {
                    return ts;
                }
            }

            return null;
        }

        public static void WriteLine( string message, params object[] parameters )
        {
            WriteLine( TraceLevel.Info, message, parameters );
        }

        public static void WriteLine( TraceLevel level, string message, params object[] parameters )
        {
            TraceSwitch traceSwitch = GetSwitch( typeof( TraceManager ) );

            if( traceSwitch == null )
            {
                return;
            }

            TraceWriteLine( traceSwitch, level, traceSwitch.DisplayName, message, parameters );
        }

        /// <summary>
        /// Lets code in this assembly pass its own type, so that frames of that type are skipped as
        /// well as this class's.
        /// </summary>
        internal static void WriteLineInternal( Type caller,
            TraceLevel level, string message, params object[] parameters )
        {
            TraceSwitch traceSwitch = GetSwitch( caller );

            if( traceSwitch == null )
            {
                return;
            }

            TraceWriteLine( traceSwitch, level, traceSwitch.DisplayName, message, parameters );
        }

        public static void WriteException( string message, params object[] parameters )
        {
            TraceWriteLine( _switchUnhandledException, TraceLevel.Error, "exception", message, parameters );
        }

        /// <summary>
        /// Only one level of inner exception is written; exceptions nested deeper are left out.
        /// </summary>
        public static void WriteException( string message, Exception exception )
        {
            if( exception.InnerException != null )
            {
                // The message and exception texts are passed as format arguments, so braces inside
                // them are not read as placeholders.
                WriteException( "{0} {1} {2} InnerException: {3} {4}", message, exception.Message, exception.StackTrace, exception.InnerException.Message, exception.InnerException.StackTrace );
            }
            else
            {
                WriteException( "{0} {1} {2}", message, exception.Message, exception.StackTrace );
            }
        }

        private static void InitializeTracing()
        {
            // The list is assigned before reading, so after a failure or a missing section it
            // stays non-null and this method does not run again.
            _switches = new List<TraceSwitch>();

            try
            {
                ConfigurationSection systemDiagnosticsSection = ConfigurationManager.GetSection("system.diagnostics") as ConfigurationSection;

                if( systemDiagnosticsSection == null || systemDiagnosticsSection.ElementInformation.Properties["switches"] == null )
                {
                    return;
                }

                // Each switch element that has a name becomes a TraceSwitch of that name, and the
                // TraceSwitch class then reads its level from the same configuration.
                foreach( ConfigurationElement elem in systemDiagnosticsSection.ElementInformation.Properties["switches"].Value as ConfigurationElementCollection )
                {
                    ElementInformation switchInfo = elem.ElementInformation;

                    if( switchInfo.Properties["name"] != null )
                    {
                        string switchName = switchInfo.Properties["name"].Value as string;

                        if( switchName != null )
                        {
                            _switches.Add( new TraceSwitch( switchName, "TraceManager switch" ) );
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                throw new InvalidOperationException( @"Unable to read application configuration", ex );
            }
        }
    }
}
