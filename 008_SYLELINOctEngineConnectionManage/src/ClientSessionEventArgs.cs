/*
 * Carries one EventRecord as standard EventArgs so session events can be raised through
 * EventHandler; the setter lets the record be replaced after construction.
 */
using SYLELIN.OctEngine.Wcf.Data;
using System;

namespace SYLELIN.OctEngine.ConnectionManager
{
    public class ClientSessionEventArgs : EventArgs
    {
        private EventRecord _eventRecord;

        public ClientSessionEventArgs(EventRecord eventRecord)
        {
            _eventRecord = eventRecord;
        }

        public EventRecord EventRecord
        {
            get
            {
                return (_eventRecord);
            }
            set
            {
                _eventRecord = value;
            }
        }
    }
}
