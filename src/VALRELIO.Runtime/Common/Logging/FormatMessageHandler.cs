/*
 * Formatter that logging callbacks receive to build a message from a format string and arguments.
 */
namespace VALRELIO.Runtime.Common.Logging
{
    public delegate string FormatMessageHandler(string format, params object[] args);
}
