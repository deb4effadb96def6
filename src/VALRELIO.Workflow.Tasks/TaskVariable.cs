/*
 * Holds a named process variable as a string plus a type name and converts it back on demand.
 * Setting Task keeps task Variables lists in step: the variable leaves its old task's list, and in
 * the new task's list it replaces whatever FindOwnVariable returns for its Name.
 */
using System;
using System.Globalization;
using System.Text.Json.Serialization;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// A process variable: its value is kept as a string and converted back by GetValue() according to Type.
    /// </summary>
    public class TaskVariable
    {
        private Task _task;

        public TaskVariable(bool init)
        {
            // With init false, Type stays null, which GetValue treats as untyped and answers with
            // the raw string.
            if (init)
                Type = "string";
        }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Ignored so the back reference to the task is not serialized.
        /// </summary>
        [JsonIgnore]
        public Task Task
        {
            get { return _task; }
            set
            {
                // Detaching first keeps the variable from sitting in two tasks' lists.
                if (_task != null)
                    _task.Variables.Remove(this);
                _task = value;
                if (_task == null)
                    return;
                // Name should be set before Task, because the lookup that removes the earlier
                // entry uses it.
                TaskVariable old = _task.FindOwnVariable(Name);
                if (old != null)
                    _task.Variables.Remove(old);
                _task.Variables.Add(this);
            }
        }

        public object GetValue()
        {
            // Type matches case-insensitively and null counts as no type. Unknown types and values
            // that fail to parse fall through to the raw string.
            string type = (Type ?? "").ToLowerInvariant();
            switch (type)
            {
                case "int":
                    int i;
                    if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
                    break;
                case "long":
                    long l;
                    if (long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
                    break;
                case "double":
                    double d;
                    // Current culture is tried first, then invariant. Under a culture with a ','
                    // decimal separator, "1,5" gives 1.5; "1.5" fails there because Float allows
                    // no group separators, and the invariant pass then gives 1.5.
                    if (double.TryParse(Value, NumberStyles.Float, CultureInfo.CurrentCulture, out d)) return d;
                    if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                    break;
                case "bool":
                    bool b;
                    if (bool.TryParse(Value, out b)) return b;
                    break;
                case "datetime":
                    DateTime t;
                    // Uses the current culture's date formats.
                    if (DateTime.TryParse(Value, out t)) return t;
                    break;
            }
            return Value;
        }

        public TaskVariable Clone()
        {
            // The copy is attached to no task until its Task is set.
            return new TaskVariable(false) { Name = Name, Type = Type, Value = Value };
        }
    }
}
