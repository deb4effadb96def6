/*
 * Holds the properties shared by tasks and task control items and copies them from one object to
 * another. Enum and mode values live in nullable fields, so an unassigned value is told apart from
 * an assigned default. The getters return the default, while DoCopyAttributeTo copies the raw
 * fields through the three Pick overloads, so only assigned values travel. CopyAttributeTo can
 * also merge executors and urgers by ID through CopyExecutors.
 */
using System;
using System.Collections.Generic;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// What a task and a task control item share: the attributes (the common properties below plus the custom
    /// attribute bag), the process/unit they belong to, the executors and the urgers.
    /// A value counts as set when it is a non-empty string, a non-zero number, a date, a true flag or an enum/mode that
    /// was assigned; only set values are copied.
    /// </summary>
    public abstract class BaseTask
    {
        /// <summary>
        /// Raw value; null means none was given, which makes Name fall back to UnitName and keeps
        /// that fallback out of copies.
        /// </summary>
        private string _name;
        /// <summary>
        /// Null until assigned, so an explicit Work can be told apart from the default and copied.
        /// </summary>
        private TaskType? _type;
        private TaskKind? _kind;
        private MessageKind? _messageKind;
        /// <summary>
        /// Nullable so that HaveExecutionMode reports whether a mode was assigned, even a mode of
        /// 0.
        /// </summary>
        private int? _executionMode;
        private int? _preemptMode;

        /// <summary>
        /// The name given, else the unit's name.
        /// </summary>
        public string Name
        {
            // Example: with _name null and UnitName "Review", Name gives "Review"; an empty string
            // falls back the same way.
            get { return string.IsNullOrEmpty(_name) ? UnitName : _name; }
            set { _name = value; }
        }

        public string Topics { get; set; }

        public string Content { get; set; }

        public int Priority { get; set; }

        public TaskType Type
        {
            get { return _type ?? TaskType.Work; }
            set { _type = value; }
        }

        public TaskKind Kind
        {
            get { return _kind ?? TaskKind.Work; }
            set { _kind = value; }
        }

        public MessageKind MessageKind
        {
            get { return _messageKind ?? MessageKind.None; }
            set { _messageKind = value; }
        }

        public string TipsMode { get; set; }

        public int ExecutionMode
        {
            get { return _executionMode ?? 0; }
            set { _executionMode = value; }
        }

        public bool HaveExecutionMode
        {
            get { return _executionMode.HasValue; }
        }

        public int PreemptMode
        {
            get { return _preemptMode ?? 0; }
            set { _preemptMode = value; }
        }

        public bool HavePreemptMode
        {
            get { return _preemptMode.HasValue; }
        }

        public DateTime LimitTime { get; set; }

        public string Trigger { get; set; }

        public string Hotkey { get; set; }

        public string AdvanceTo { get; set; }

        public bool AdvanceToDefault { get; set; }

        public string ProcessCode { get; set; }

        public string ProcessName { get; set; }

        public int ProcessVersion { get; set; }

        public string UnitCode { get; set; }

        public string UnitName { get; set; }

        public string ProcessFCode
        {
            // Never null: a missing ProcessCode reads as an empty string.
            get { return ProcessCode ?? ""; }
        }

        public string UnitFCode
        {
            get
            {
                // Both parts are needed. With ProcessCode "P1" and UnitCode "U2" this gives
                // "P1.U2"; a missing UnitCode gives "" rather than "P1.".
                if (string.IsNullOrEmpty(ProcessCode) || string.IsNullOrEmpty(UnitCode))
                    return "";
                return ProcessCode + "." + UnitCode;
            }
        }

        public string Key1 { get; set; }

        public string Data1 { get; set; }

        public Dictionary<string, object> Attributes { get; } = new Dictionary<string, object>();

        public List<TaskExecutor> Executors { get; } = new List<TaskExecutor>();

        public List<TaskExecutor> Urgers { get; } = new List<TaskExecutor>();

        public void SetAttributeObject(string id, object value)
        {
            Attributes[id] = value;
        }

        public TaskExecutor TryGetExecutor(string id)
        {
            // Compares IDs with ==, so a null id matches an executor whose ID is null; returns the
            // first match or null.
            return Executors.Find(e => e.ID == id);
        }

        /// <summary>
        /// Copies the set attributes to target. overwrite: a set value replaces the target's (else only the target's
        /// unset values are filled). withExecutors: also copies the executors and urgers the target lacks.
        /// </summary>
        public virtual void CopyAttributeTo(BaseTask target, bool overwrite = false, bool withExecutors = false)
        {
            // Attributes go first; executors and urgers follow only when withExecutors is true,
            // and they merge without removing any the target already holds.
            DoCopyAttributeTo(target, overwrite);
            if (!withExecutors)
                return;
            CopyExecutors(Executors, target.Executors);
            CopyExecutors(Urgers, target.Urgers);
        }

        protected virtual void DoCopyAttributeTo(BaseTask target, bool overwrite)
        {
            // Uses the raw fields, not the getters, so the Name fallback and the Type/Kind
            // defaults are never written into the target as if they were assigned.
            target._name = Pick(target._name, _name, overwrite);
            target.Topics = Pick(target.Topics, Topics, overwrite);
            target.Content = Pick(target.Content, Content, overwrite);
            // Zero counts as unset: a source Priority of 0 never replaces a target value, even
            // with overwrite.
            target.Priority = Pick(target.Priority, Priority, overwrite);
            target._type = Pick(target._type, _type, overwrite);
            target._kind = Pick(target._kind, _kind, overwrite);
            target._messageKind = Pick(target._messageKind, _messageKind, overwrite);
            target.TipsMode = Pick(target.TipsMode, TipsMode, overwrite);
            target._executionMode = Pick(target._executionMode, _executionMode, overwrite);
            target._preemptMode = Pick(target._preemptMode, _preemptMode, overwrite);
            // Same rule for dates, with DateTime.MinValue counting as unset.
            if (LimitTime != DateTime.MinValue && (overwrite || target.LimitTime == DateTime.MinValue))
                target.LimitTime = LimitTime;
            target.Trigger = Pick(target.Trigger, Trigger, overwrite);
            target.Hotkey = Pick(target.Hotkey, Hotkey, overwrite);
            target.AdvanceTo = Pick(target.AdvanceTo, AdvanceTo, overwrite);
            // Flags only turn on: a true on either side makes the target true, and overwrite
            // cannot clear it.
            target.AdvanceToDefault = target.AdvanceToDefault || AdvanceToDefault;
            target.ProcessCode = Pick(target.ProcessCode, ProcessCode, overwrite);
            target.ProcessName = Pick(target.ProcessName, ProcessName, overwrite);
            target.ProcessVersion = Pick(target.ProcessVersion, ProcessVersion, overwrite);
            target.UnitCode = Pick(target.UnitCode, UnitCode, overwrite);
            target.UnitName = Pick(target.UnitName, UnitName, overwrite);
            target.Key1 = Pick(target.Key1, Key1, overwrite);
            target.Data1 = Pick(target.Data1, Data1, overwrite);
            // With overwrite every source key replaces the target's; without it only missing keys
            // are added. Keys found only in the target are kept either way.
            foreach (var a in Attributes)
                if (overwrite || !target.Attributes.ContainsKey(a.Key))
                    target.Attributes[a.Key] = a.Value;
        }

        protected static string Pick(string target, string source, bool overwrite)
        {
            // Example: target "A", source "B" gives "B" with overwrite and keeps "A" without it;
            // target "" takes "B" either way; a null or "" source always keeps the target.
            if (string.IsNullOrEmpty(source) || (!overwrite && !string.IsNullOrEmpty(target)))
                return target;
            return source;
        }

        protected static int Pick(int target, int source, bool overwrite)
        {
            // Example: target 3, source 5 gives 5 only with overwrite; target 0 takes 5 either
            // way; source 0 keeps the target.
            return source != 0 && (overwrite || target == 0) ? source : target;
        }

        protected static T? Pick<T>(T? target, T? source, bool overwrite) where T : struct
        {
            // Same rule for nullable enums and modes: a source without a value never clears the
            // target.
            return source.HasValue && (overwrite || !target.HasValue) ? source : target;
        }

        /// <summary>
        /// Adds copies of the executors of source that target does not hold yet (by ID).
        /// </summary>
        public static void CopyExecutors(List<TaskExecutor> source, List<TaskExecutor> target)
        {
            // Target grows as the loop runs, so repeated IDs within source are also added only
            // once.
            for (int i = 0; i < source.Count; i++)
            {
                // Null entries in source are skipped; what is added is the result of Clone on the
                // source entry.
                if (source[i] != null && !target.Exists(e => e.ID == source[i].ID))
                    target.Add(source[i].Clone());
            }
        }
    }
}
