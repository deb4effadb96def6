/*
 * Dictionary-backed context with an optional parent link. Reads either stay in this context or
 * walk up the parents, and they stop at the first context holding the key. GetT casts strictly,
 * while TryGetT, GetBool and GetString fall back to a default on a missing value or an unsuitable
 * type. GetData flattens the chain so that nearer contexts win.
 */
using System.Collections.Generic;

namespace VALRELIO.Workflow.Common.Context
{
    public class WorkflowContext : IContext
    {
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        public WorkflowContext(object owner)
        {
            Owner = owner;
        }

        public IContext Parent { get; internal set; }

        public object Owner { get; }

        public IDictionary<string, object> Data
        {
            get { return _data; }
        }

        public void Add(string key, object value)
        {
            // Dictionary.Add throws on an existing key, whereas Set overwrites.
            _data.Add(key, value);
        }

        public void Set(string key, object value)
        {
            _data[key] = value;
        }

        public bool Contains(string key)
        {
            return _data.ContainsKey(key);
        }

        public object TryGet(string key, bool recursive)
        {
            // With recursive false, the loop ends after this context. A key stored with a null
            // value still stops the walk and returns null.
            for (IContext context = this; context != null; context = recursive ? context.Parent : null)
            {
                object value;
                if (context.Data.TryGetValue(key, out value))
                    return value;
            }
            return null;
        }

        public T GetT<T>(string key, bool recursive = true)
        {
            object value = TryGet(key, recursive);
            // A value of another type throws InvalidCastException. For example, "days" = 5 read as
            // string throws here, while TryGetT returns null.
            return value == null ? default(T) : (T)value;
        }

        public T TryGetT<T>(string key, bool recursive = true)
        {
            return TryGet(key, recursive) is T value ? value : default(T);
        }

        public bool GetBool(string key, bool defaultValue, bool recursive = true)
        {
            // Accepts a bool, or a string that bool.TryParse accepts, case-insensitively; "yes" or
            // 1 yields defaultValue.
            object value = TryGet(key, recursive);
            if (value is bool)
                return (bool)value;
            bool result;
            if (value is string && bool.TryParse((string)value, out result))
                return result;
            return defaultValue;
        }

        public string GetString(string key, string defaultValue, bool recursive)
        {
            object value = TryGet(key, recursive);
            // A missing key and a null value both give defaultValue.
            return value == null ? defaultValue : value.ToString();
        }

        public void GetData(Dictionary<string, object> data, bool recursive)
        {
            // Parents are copied first, so a key in this context overwrites the same key from its
            // ancestors.
            if (recursive && Parent != null)
                Parent.GetData(data, true);
            foreach (KeyValuePair<string, object> pair in _data)
                data[pair.Key] = pair.Value;
        }
    }
}
