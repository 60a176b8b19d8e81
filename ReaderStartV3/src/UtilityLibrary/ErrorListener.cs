using System;
using System.Diagnostics;

namespace UtilityLibrary
{
    /// <summary>
    /// TraceListener for the PresentationTraceSources.DataBindingSource can be used to track errors in the bindings
    /// Has to be activated by Programcode on program-execution in order to show up
    /// </summary>
    public class ErrorListener : TraceListener
    {
        private Action<string> _logActionWrite;
        private Action<string> _logActionWriteLine;

        /// <summary>
        /// Each call adds another listener, so calling it twice sends every binding message twice.
        /// </summary>
        public static void Listen(Action<string> logActionWrite, Action<string> logActionWriteLine)
        {
            // WPF reports binding errors through this trace source; a listener added here receives
            // them without the debugger.
            PresentationTraceSources.DataBindingSource.Listeners.Add(new ErrorListener { _logActionWrite = logActionWrite, _logActionWriteLine = logActionWriteLine });
        }

        public override void Write(string message)
        {
            // Null callbacks are allowed, and their messages are dropped.
            _logActionWrite?.Invoke(message);
        }

        public override void WriteLine(string message)
        {
            _logActionWriteLine?.Invoke(message);
        }
    }
}
