/*
 * Static relay for log text. LogWrite passes the text and entry type to whoever subscribed to
 * OnLogWrite, and does nothing when no one has.
 */
using System;
using System.Diagnostics;

namespace StaticLog
{
    public static class LogConnector
    {
        // Event handler declarations
        public delegate void OnLogWriteDelegate(string text, EventLogEntryType type);

        // Events
        public static event OnLogWriteDelegate OnLogWrite;

        // Functions
        public static void LogWrite(string text, EventLogEntryType type)
        {
            // The lock serializes calls, so handlers never run at the same time through this
            // method.
            lock( thisLock )
            {
                if ( OnLogWrite != null )
                {
                    OnLogWrite( text, type );
                }
            }
        }

        // private attributes
        static private Object thisLock = new Object();
    }
}
