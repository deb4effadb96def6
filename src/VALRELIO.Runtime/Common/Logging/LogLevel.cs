/*
 * Three log levels with default values Low = 0, Middle = 1, High = 2.
 */
namespace VALRELIO.Runtime.Common.Logging
{
    public enum LogLevel
    {
        Low,
        Middle,
        High
    }
}
