/*
 * Runs a JavaScript expression with Jint: each call builds a new engine, sets every context
 * parameter as a global, evaluates the script and converts the result to the requested CLR type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jint;
using Jint.Native;
using Jint.Runtime;

namespace VALRELIO.Workflow.Scripts
{
    /// <summary>
    /// JavaScript expressions (Jint). The parameters are globals; CLR objects keep their members, and the
    /// types of this assembly are reachable with importNamespace.
    /// </summary>
    public static class ScriptEngine
    {
        public static IScriptContext CreateScriptContext(Dictionary<string, object> parameters)
        {
            return new ScriptContext(parameters);
        }

        /// <summary>
        /// Evaluates the script and converts its value to T; an undefined identifier, null or undefined give default(T).
        /// </summary>
        public static T RunScript2<T>(string script, IScriptContext context)
        {
            if (string.IsNullOrEmpty(script))
                return default(T);
            Engine engine = new Engine(options => options.AllowClr(typeof(ScriptEngine).Assembly));
            // The context must be a ScriptContext, such as CreateScriptContext returns; the cast
            // fails otherwise.
            foreach (KeyValuePair<string, object> pair in ((ScriptContext)context).Parameters)
                engine.SetValue(pair.Key, pair.Value);
            JsValue value;
            try
            {
                value = engine.Evaluate(script);
            }
            catch (JavaScriptException e) when (e.Error.IsObject() && e.Error.AsObject().Get("name").ToString() == "ReferenceError")
            {
                return default(T);
            }
            return ConvertTo<T>(value);
        }

        private static T ConvertTo<T>(JsValue value)
        {
            if (value.IsNull() || value.IsUndefined())
                return default(T);
            // A JS array comes back as object[] and is wrapped in a List<object>.
            object result = value.IsArray() ? new List<object>((object[])value.ToObject()) : value.ToObject();
            if (result is DateTime && ((DateTime)result).Kind == DateTimeKind.Utc)
                result = ((DateTime)result).ToLocalTime();
            if (result is T)
                return (T)result;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            // Primitives use their JS text, so 0.5 stays "0.5" whatever the current culture.
            if (type == typeof(string))
                return (T)(object)(value.IsPrimitive() ? value.ToString() : result.ToString());
            if (type == typeof(bool) && result is string)
                return (T)(object)bool.Parse((string)result);
            // The invariant culture makes numeric text parse with a dot; a double 2.5 converted to
            // int gives 2, because Convert rounds half to even.
            return (T)Convert.ChangeType(result, type, CultureInfo.InvariantCulture);
        }
    }
}
