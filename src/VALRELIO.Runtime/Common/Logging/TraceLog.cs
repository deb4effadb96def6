/*
 * Logger that writes through System.Diagnostics.Trace, using "{name} {level}" as the category. The
 * begin call writes its message and returns a Stopwatch timestamp. The end call needs that token
 * to append the elapsed milliseconds.
 */
using System;
using System.Diagnostics;

namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// IGTPLog writing through System.Diagnostics.Trace.
    /// </summary>
    internal class TraceLog : IGTPLog
    {
        private readonly string _name;

        public TraceLog(string name)
        {
            _name = name;
        }

        public object BeginWriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessage)
        {
            Trace.WriteLine(Format(formatMessage), _name + " " + level);
            // The token is a boxed long; EndWriteTraceLog casts it back, so only a token returned
            // from this method fits there.
            return Stopwatch.GetTimestamp();
        }

        public void EndWriteTraceLog(object beginToken, LogLevel level, Action<FormatMessageHandler> formatMessage)
        {
            TimeSpan elapsed = Stopwatch.GetElapsedTime((long)beginToken);
            // Milliseconds with up to three decimals; for example, 12.34567 ms prints as "12.346
            // ms".
            Trace.WriteLine(string.Format("{0} ({1:0.###} ms)", Format(formatMessage), elapsed.TotalMilliseconds), _name + " " + level);
        }

        private static string Format(Action<FormatMessageHandler> formatMessage)
        {
            string text = null;
            // The caller's callback receives a formatter that captures the text; if the callback
            // never calls it, the text stays null.
            formatMessage((format, args) => text = string.Format(format, args));
            return text;
        }
    }
}
