/*
 * Gives every caller a new TraceLog named after T's full type name.
 */
namespace VALRELIO.Runtime.Common.Logging
{
    public static class VALRELIOLogManager
    {
        public static IGTPLog GetLogger<T>()
        {
            return new TraceLog(typeof(T).FullName);
        }
    }
}
