namespace VALRELIO.Workflow.Common
{
    public static class StringUtils
    {
        /// <summary>
        /// Simple name of a (possibly assembly-qualified) type or entity name: "A.B.Leave, Asm" gives "Leave".
        /// </summary>
        public static string GetNameOnly(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            int comma = name.IndexOf(',');
            if (comma >= 0)
                name = name.Substring(0, comma).Trim();
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// Last segment after separator: "org/dept/user" gives "user"; null or "" gives "".
        /// </summary>
        public static string GetFileName(string path, char separator)
        {
            if (string.IsNullOrEmpty(path))
                return "";
            return path.Substring(path.LastIndexOf(separator) + 1);
        }
    }
}
