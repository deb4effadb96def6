using System.Collections.Generic;

namespace VALRELIO.Workflow.Common.Context
{
    /// <summary>
    /// Key/value store of an action, chained to the context of the enclosing action.
    /// A recursive read stops at the nearest context holding the key, even when its value is null.
    /// </summary>
    public interface IContext
    {
        IContext Parent { get; }

        object Owner { get; }

        IDictionary<string, object> Data { get; }

        void Add(string key, object value);

        void Set(string key, object value);

        bool Contains(string key);

        object TryGet(string key, bool recursive);

        T GetT<T>(string key, bool recursive = true);

        T TryGetT<T>(string key, bool recursive = true);

        bool GetBool(string key, bool defaultValue, bool recursive = true);

        string GetString(string key, string defaultValue, bool recursive);

        void GetData(Dictionary<string, object> data, bool recursive);
    }
}
