/*
 * Resolves a type from its name by trying Type.GetType first, then each assembly loaded in the
 * current AppDomain. The first match wins. When nothing matches, it throws TypeLoadException or
 * returns null, depending on throwOnError.
 */
using System;
using System.Reflection;

namespace VALRELIO.Runtime.Common
{
    public static class RuntimeResolver
    {
        /// <summary>
        /// Type.GetType, then each loaded assembly.
        /// </summary>
        public static Type ResolveRuntimeType(string typeName, bool throwOnError)
        {
            // Without an assembly-qualified name, this finds only types in the calling assembly
            // and the core library; the loop covers the rest.
            Type type = Type.GetType(typeName, false);
            if (type != null)
                return type;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName, false);
                if (type != null)
                    return type;
            }
            if (throwOnError)
                throw new TypeLoadException(string.Format("Type '{0}' cannot be resolved.", typeName));
            return null;
        }
    }
}
