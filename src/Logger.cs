using System.Diagnostics;

namespace SkypeSedator
{
    /// <summary>
    /// Writes the observer's trace lines to System.Diagnostics.Trace.
    /// </summary>
    public static class Logger
    {
        public static void log( object message )
        {
            Trace.WriteLine( message );
        }
    }
}
