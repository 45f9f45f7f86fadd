/*
 * Returns an EventLog bound to an existing log and source, and throws InvalidOperationException if
 * either one is missing.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace SYLELIN.Utility
{
    public static class EventLogWrapper
    {
        public static EventLog CreateEventLog(string eventLogName, string eventSourceName)
        {
            if(!EventLog.Exists(eventLogName))
                throw new InvalidOperationException("eventLogName: event log with this name does not exist." + eventLogName);

            // A source counts as registered when a subkey with its name exists under the log's key
            // in HKLM; both keys are opened read-only.
            using( RegistryKey eventLogRegKey = Registry.LocalMachine.OpenSubKey( @"SYSTEM\CurrentControlSet\Services\EventLog\" + eventLogName, false ))
            using( RegistryKey eventSourceRegKey = eventLogRegKey.OpenSubKey( eventSourceName, false ))
            {
                if( null != eventSourceRegKey )
                {
                    return new EventLog(eventLogName) { Source = eventSourceName };
                }
            }

            throw new InvalidOperationException("eventSourceName: event source with this name does not exist." + eventSourceName);
        }
    }
}
