using System.Collections.Generic;
using System.Text.Json;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// One operation button of a task: action (id), caption, result, remark, hotkey flag, confirm text, UI url.
    /// </summary>
    public class TriggerJsonObject
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public string id;
        public string text;
        public string rt;
        public string rk;
        public bool hk;
        public string dlg;
        public string url;

        /// <summary>
        /// JSON array of the items (all == false: only the hotkey ones); "" when none is kept.
        /// </summary>
        public static string SaveToString(TriggerJsonObject[] items, bool all)
        {
            List<TriggerJsonObject> kept = new List<TriggerJsonObject>();
            foreach (TriggerJsonObject item in items)
                if (all || item.hk)
                    kept.Add(item);
            return kept.Count == 0 ? "" : JsonSerializer.Serialize(kept, Options);
        }
    }
}
