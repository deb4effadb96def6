/*
 * Calls a method on a service by name with loosely typed arguments. Invoke scans the service
 * type's public methods for a matching name and parameter count. It calls the first one, in
 * reflection's order, for which TryConvert can convert every argument. If nothing matches, it
 * throws MissingMethodException. Exceptions thrown by the called method reach the caller
 * unwrapped.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace VALRELIO.Runtime.Biz.Service
{
    /// <summary>
    /// Calls a public method of a service by name, converting script values (numbers, strings) to the parameter types.
    /// </summary>
    internal class ServiceInvoker : IGenericServiceInvoker
    {
        private readonly object _service;

        public ServiceInvoker(object service)
        {
            _service = service;
        }

        public object Invoke(string methodName, object[] args)
        {
            // A null argument array is treated as a call with no arguments.
            args = args ?? new object[0];
            foreach (MethodInfo method in _service.GetType().GetMethods())
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name != methodName || parameters.Length != args.Length)
                    continue;
                // A fresh array per candidate, because a failed conversion may leave it partly
                // filled.
                object[] values = new object[args.Length];
                if (TryConvert(args, parameters, values))
                    return method.Invoke(_service, BindingFlags.DoNotWrapExceptions, null, values, null);
            }
            // Reached when no method has this name and argument count, or when none accepted the
            // arguments after conversion.
            throw new MissingMethodException(_service.GetType().FullName, methodName);
        }

        internal static bool TryConvert(object[] args, ParameterInfo[] parameters, object[] values)
        {
            for (int i = 0; i < args.Length; i++)
            {
                object arg = args[i];
                Type type = parameters[i].ParameterType;
                // Converts to the underlying type of a nullable parameter; for example, int? is
                // converted as int.
                Type target = Nullable.GetUnderlyingType(type) ?? type;
                if (arg == null || type.IsInstanceOfType(arg))
                {
                    // A null argument is rejected only for a non-nullable value type; null passes
                    // for string, object or int?.
                    if (arg == null && type.IsValueType && target == type)
                        return false;
                    values[i] = arg;
                    continue;
                }
                // Conversion is attempted only when both the argument and the target type
                // implement IConvertible.
                if (!(arg is IConvertible) || !typeof(IConvertible).IsAssignableFrom(target))
                    return false;
                try
                {
                    // Uses the invariant culture. For example, the string "12" and the long 12
                    // both become the int 12, and "1.5" parses with a dot for a double parameter.
                    values[i] = Convert.ChangeType(arg, target, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    // Format, cast and overflow failures mean "try the next method", not an error.
                    // For example, "abc" for an int, or 300 for a byte.
                    return false;
                }
            }
            return true;
        }
    }
}
