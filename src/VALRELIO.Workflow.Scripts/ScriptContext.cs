/*
 * Keeps script variables in its own dictionary, a shallow copy of the one given, so SetParameter
 * never alters the caller's dictionary.
 */
using System.Collections.Generic;

namespace VALRELIO.Workflow.Scripts
{
    public class ScriptContext : IScriptContext
    {
        public ScriptContext(Dictionary<string, object> parameters)
        {
            // A null dictionary gives an empty parameter set.
            Parameters = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
        }

        public Dictionary<string, object> Parameters { get; }

        public bool ContainsParameter(string name)
        {
            return Parameters.ContainsKey(name);
        }

        public void SetParameter(string name, object value)
        {
            Parameters[name] = value;
        }
    }
}
