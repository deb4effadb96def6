using System;

namespace VALRELIO.Runtime.Common.Logging
{
    public interface IGTPLog
    {
        /// <summary>
        /// Writes the begin line and returns the token that EndWriteTraceLog measures the elapsed time from.
        /// </summary>
        object BeginWriteTraceLog(LogLevel level, Action<FormatMessageHandler> formatMessage);

        void EndWriteTraceLog(object beginToken, LogLevel level, Action<FormatMessageHandler> formatMessage);
    }
}
