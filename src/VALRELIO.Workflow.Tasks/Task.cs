using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// A node of the task graph, the whole state of a running process. Parent/Children: process task, unit tasks,
    /// per-executor sub-tasks; a child set through Parent is parallel (has ParentID) and ends with its parent, one set
    /// through SetParentOnly is independent (notices, copies). Prevs/Nexts: the order in which unit tasks followed each other.
    /// </summary>
    public class Task : BaseTask
    {
        /// <summary>
        /// Matched exactly, case-sensitive, against UnitType.
        /// </summary>
        private static readonly string[] UserUnitTypes = { "UserTask", "ApprovalTask", "VoteTask", "FreeTask" };

        private Task _parent;

        /// <summary>
        /// With init false, ID stays null until a clone copies one in (see DoCopyTree).
        /// </summary>
        public Task(bool init)
        {
            if (init)
                Init();
        }

        /// <summary>
        /// Gives the task a new identity: new ID, create time, new and READY.
        /// </summary>
        public void Init()
        {
            // Only the identity and end state are reset; attributes, executors, variables and
            // links stay as they are.
            ID = Guid.NewGuid().ToString();
            CreateTime = DateTime.Now;
            EndTime = null;
            Terminator = null;
            IsNew = true;
            Status = TaskStatus.READY;
        }

        #region Identity and status

        public string ID { get; private set; }

        public DateTime CreateTime { get; private set; }

        public DateTime? EndTime { get; private set; }

        /// <summary>
        /// Created in this run and not handled (ended) yet.
        /// </summary>
        public bool IsNew { get; private set; }

        public TaskStatus Status { get; set; }

        public bool Active
        {
            get { return Status == TaskStatus.READY || Status == TaskStatus.Active || Status == TaskStatus.Running; }
        }

        public string FlowID { get; set; }

        public string ModuleFCode { get; set; }

        public string ModuleFName { get; set; }

        public string UnitType { get; set; }

        public bool IsUserTask
        {
            // Needs both the ACTIVITY kind and one of the listed unit types.
            get { return Kind == TaskKind.ACTIVITY && Array.IndexOf(UserUnitTypes, UnitType) >= 0; }
        }

        public string Key2 { get; set; }

        public string Data2 { get; set; }

        public string Result { get; set; }

        public string Remark { get; set; }

        public string DefaultResult { get; set; }

        public string DefaultRemark { get; set; }

        public string URL { get; set; }

        public string URLContent { get; set; }

        public string URLTemplate { get; set; }

        public string URLTemplateContent { get; set; }

        public int FinishRage { get; set; }

        /// <summary>
        /// When the task warns that its limit time is near (the calendar's warning before the limit).
        /// </summary>
        public DateTime WarningTime { get; set; }

        public bool Temp { get; set; }

        public string BackTo { get; set; }

        public bool CanAdvanceTo
        {
            get { return !string.IsNullOrEmpty(AdvanceTo); }
        }

        public bool CanAdvanceToDefault
        {
            get { return CanAdvanceTo && AdvanceToDefault; }
        }

        public List<TaskVariable> Variables { get; } = new List<TaskVariable>();

        public List<TaskToken> Tokens { get; } = new List<TaskToken>();

        public List<TaskTips> Tips { get; } = new List<TaskTips>();

        public List<TaskControlItem> Prophets { get; } = new List<TaskControlItem>();

        #endregion

        #region Hierarchy

        /// <summary>
        /// Setting links the task into parent.Children as a parallel child (ParentID) and inherits the parent's
        /// process, business data and custom attributes; null unlinks it.
        /// </summary>
        [JsonIgnore]
        public Task Parent
        {
            get { return _parent; }
            set
            {
                // Links first, then sets ParentID. DoInherit fills only values the child lacks.
                // Assigning the current parent again skips the relink but still makes the child
                // parallel and inherits again.
                DoLink(value);
                ParentID = value == null ? null : value.ID;
                if (value != null)
                    DoInherit(value);
            }
        }

        /// <summary>
        /// Links the task under parent as an independent child (no ParentID, nothing inherited).
        /// </summary>
        public void SetParentOnly(Task parent)
        {
            DoLink(parent);
            // Clears ParentID even when parent is unchanged, so a parallel child becomes
            // independent.
            ParentID = null;
        }

        private void DoLink(Task parent)
        {
            // Returning early keeps a task from being added to the same Children list twice.
            if (parent == _parent)
                return;
            if (_parent != null)
                _parent.Children.Remove(this);
            _parent = parent;
            if (parent != null)
                parent.Children.Add(this);
        }

        protected virtual void DoInherit(Task parent)
        {
            ProcessCode = Pick(ProcessCode, parent.ProcessCode, false);
            ProcessName = Pick(ProcessName, parent.ProcessName, false);
            ProcessVersion = Pick(ProcessVersion, parent.ProcessVersion, false);
            ModuleFCode = Pick(ModuleFCode, parent.ModuleFCode, false);
            ModuleFName = Pick(ModuleFName, parent.ModuleFName, false);
            FlowID = Pick(FlowID, parent.FlowID, false);
            Key1 = Pick(Key1, parent.Key1, false);
            Data1 = Pick(Data1, parent.Data1, false);
            Key2 = Pick(Key2, parent.Key2, false);
            Data2 = Pick(Data2, parent.Data2, false);
            // Inherited attributes never replace the child's own keys; values are shared by
            // reference.
            foreach (var a in parent.Attributes)
                if (!Attributes.ContainsKey(a.Key))
                    Attributes[a.Key] = a.Value;
        }

        public string ParentID { get; private set; }

        public bool IsParallel
        {
            get { return !string.IsNullOrEmpty(ParentID); }
        }

        public List<Task> Children { get; } = new List<Task>();

        /// <summary>
        /// No parallel child is open.
        /// </summary>
        public bool ChildrenInActive
        {
            // Independent and ended children do not count; a task with no children gives true.
            get { return !Children.Exists(c => c.IsParallel && c.Active); }
        }

        public Task GetParent()
        {
            return Parent;
        }

        /// <summary>
        /// The process task this task belongs to (itself for a process task).
        /// </summary>
        public Task GetFlowTask()
        {
            Task t = this;
            // Climbs until a process task (Kind Normal). When none is found, it returns the
            // topmost ancestor.
            while (t.Kind != TaskKind.Normal && t.Parent != null)
                t = t.Parent;
            return t;
        }

        /// <summary>
        /// The first unit task of the flow, reached back along Prevs; inFlow false continues into the parent processes.
        /// </summary>
        public Task GetRootTask(bool inFlow)
        {
            Task t = this;
            HashSet<Task> seen = new HashSet<Task>();
            // Follows only the first predecessor. The seen set stops the walk at the task where a
            // cycle closes.
            while (t.Prevs.Count > 0 && seen.Add(t))
                t = t.Prevs[0];
            if (inFlow)
                return t;
            Task flow = t.GetFlowTask();
            // Goes on from the parent of the flow task, so the result is the root of the outermost
            // flow.
            return flow.Parent == null ? t : flow.Parent.GetRootTask(false);
        }

        public Task GetTaskInChildren(string id)
        {
            // Depth-first over parallel and independent children alike; this task itself is never
            // matched.
            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i].ID == id)
                    return Children[i];
                Task t = Children[i].GetTaskInChildren(id);
                if (t != null)
                    return t;
            }
            return null;
        }

        #endregion

        #region Flow links

        /// <summary>
        /// Prevs and Nexts point at each other (see AddPrevTask), so they are not serialized and
        /// must be rebuilt after loading.
        /// </summary>
        [JsonIgnore]
        public List<Task> Prevs { get; } = new List<Task>();

        [JsonIgnore]
        public List<Task> Nexts { get; } = new List<Task>();

        /// <summary>
        /// Records prev as a predecessor (and this as its next); null forgets the predecessors of this task
        /// (their Nexts keep the history).
        /// </summary>
        public void AddPrevTask(Task prev)
        {
            // Only this side is cleared; the predecessors' Nexts still point here.
            if (prev == null)
            {
                Prevs.Clear();
                return;
            }
            // Self-links and duplicates are ignored, so a task appears at most once in each list.
            if (prev == this || Prevs.Contains(prev))
                return;
            Prevs.Add(prev);
            if (!prev.Nexts.Contains(this))
                prev.Nexts.Add(this);
        }

        /// <summary>
        /// Breadth-first walk along Prevs (or Nexts): adds the matching tasks (that pass accept) to result, nearest
        /// first; deep goes on past a matching task.
        /// </summary>
        protected void DoWalk(bool forward, Predicate<Task> match, List<Task> result, bool deep, Predicate<Task> accept = null)
        {
            // This task is marked seen, so it is never in the result even when a cycle leads back
            // to it.
            HashSet<Task> seen = new HashSet<Task> { this };
            Queue<Task> queue = new Queue<Task>(forward ? Nexts : Prevs);
            while (queue.Count > 0)
            {
                Task t = queue.Dequeue();
                // A task reached by several paths is handled once, at its first (nearest) arrival.
                if (!seen.Add(t))
                    continue;
                bool hit = match(t);
                // result is not cleared. Entries the caller passed in are kept and never added
                // again.
                if (hit && (accept == null || accept(t)) && !result.Contains(t))
                    result.Add(t);
                // When not deep, the walk stops at the first hit on each path. Tasks that do not
                // match are passed through.
                if (hit && !deep)
                    continue;
                foreach (Task n in forward ? t.Nexts : t.Prevs)
                    queue.Enqueue(n);
            }
        }

        /// <summary>
        /// Previous user tasks: all of them (all) or the nearest on each path; oneByUnit keeps the nearest per unit.
        /// </summary>
        public void GetPrevUserTasks(List<Task> result, bool all, bool oneByUnit)
        {
            // accept checks result as it grows. The nearest task of each unit wins, and units
            // already in the caller's result are skipped. All tasks with an empty UnitFCode count
            // as one unit.
            DoWalk(false, t => t.IsUserTask, result, all,
                t => !oneByUnit || !result.Exists(r => r.UnitFCode == t.UnitFCode));
        }

        public void GetNextUserTasks(List<Task> result)
        {
            DoWalk(true, t => t.IsUserTask, result, false);
        }

        public void GetPrevTasksInUnit(string unitFCode, List<Task> result, bool deep = true)
        {
            DoWalk(false, t => t.UnitFCode == unitFCode, result, deep);
        }

        public void GetPrevTasksInUnits2(List<string> unitFCodes, List<Task> result, bool deep)
        {
            DoWalk(false, t => unitFCodes.Contains(t.UnitFCode), result, deep);
        }

        /// <summary>
        /// The open tasks that followed this one: the first active task on each path.
        /// </summary>
        public void GetActiveNextTasks2(List<Task> result)
        {
            DoWalk(true, t => t.Active, result, false);
        }

        public void GetActiveNextTasksInUnits(List<string> unitFCodes, List<Task> result)
        {
            // Keeps walking past matching tasks; only the open ones are added.
            DoWalk(true, t => unitFCodes.Contains(t.UnitFCode), result, true, t => t.Active);
        }

        public void GetNextTasksInUnits(List<string> unitFCodes, List<Task> result)
        {
            DoWalk(true, t => unitFCodes.Contains(t.UnitFCode), result, true);
        }

        public Task TryGetPrevTaskByID(string id)
        {
            List<Task> result = new List<Task>();
            DoWalk(false, t => t.ID == id, result, false);
            return result.Count == 0 ? null : result[0];
        }

        /// <summary>
        /// A predecessor with that ID, else any task of the flow with that ID.
        /// </summary>
        public Task GetPrevTaskByID2(string id)
        {
            // The fallback searches the flow task's descendants, not the flow task itself.
            return TryGetPrevTaskByID(id) ?? GetFlowTask().GetTaskInChildren(id);
        }

        /// <summary>
        /// This task, the nearest predecessor or else the nearest ancestor that carries predefined next steps.
        /// </summary>
        public Task GetProphetTask()
        {
            // Order: this task, then its predecessors, then each ancestor in turn with its own
            // predecessors.
            if (Prophets.Count > 0)
                return this;
            List<Task> result = new List<Task>();
            DoWalk(false, t => t.Prophets.Count > 0, result, false);
            if (result.Count > 0)
                return result[0];
            return Parent == null ? null : Parent.GetProphetTask();
        }

        public TaskControlItem TryGetInProphets(string unitFCode)
        {
            return Prophets.Find(p => p.UnitFCode == unitFCode);
        }

        #endregion

        #region Variables, tips, attributes

        /// <summary>
        /// The variable of this task, else of its nearest ancestor, with that name; null if none.
        /// </summary>
        public TaskVariable FindVariableByName(string name)
        {
            // The climb follows independent parents (SetParentOnly) as well as parallel ones.
            return FindOwnVariable(name) ?? (Parent == null ? null : Parent.FindVariableByName(name));
        }

        internal TaskVariable FindOwnVariable(string name)
        {
            return Variables.Find(v => v.Name == name);
        }

        public void AddTips(TaskTips tips)
        {
            Tips.Add(tips);
        }

        protected override void DoCopyAttributeTo(BaseTask target, bool overwrite)
        {
            base.DoCopyAttributeTo(target, overwrite);
            Task t = target as Task;
            if (t == null)
                return;
            t.FlowID = Pick(t.FlowID, FlowID, overwrite);
            t.ModuleFCode = Pick(t.ModuleFCode, ModuleFCode, overwrite);
            t.ModuleFName = Pick(t.ModuleFName, ModuleFName, overwrite);
            t.UnitType = Pick(t.UnitType, UnitType, overwrite);
            t.Key2 = Pick(t.Key2, Key2, overwrite);
            t.Data2 = Pick(t.Data2, Data2, overwrite);
            t.DefaultResult = Pick(t.DefaultResult, DefaultResult, overwrite);
            t.DefaultRemark = Pick(t.DefaultRemark, DefaultRemark, overwrite);
            t.URL = Pick(t.URL, URL, overwrite);
            t.URLContent = Pick(t.URLContent, URLContent, overwrite);
            t.URLTemplate = Pick(t.URLTemplate, URLTemplate, overwrite);
            t.URLTemplateContent = Pick(t.URLTemplateContent, URLTemplateContent, overwrite);
            t.FinishRage = Pick(t.FinishRage, FinishRage, overwrite);
            t.BackTo = Pick(t.BackTo, BackTo, overwrite);
            // Temp can only be turned on by a copy, like AdvanceToDefault.
            t.Temp = t.Temp || Temp;
        }

        /// <summary>
        /// Drops what belonged to this instance only (after a clone): result, remark, back/advance targets,
        /// executors, terminator, tips and prophets.
        /// </summary>
        public void ClearPrivateAttributes()
        {
            // Creator, Urgers, Variables and the other attributes are kept.
            Result = null;
            Remark = null;
            BackTo = null;
            AdvanceTo = null;
            AdvanceToDefault = false;
            Temp = false;
            Executors.Clear();
            Terminator = null;
            EndTime = null;
            Tips.Clear();
            Prophets.Clear();
        }

        /// <summary>
        /// Makes target a new task (new identity, READY) with this task's attributes and variables, without links or executors.
        /// </summary>
        public void CloneForNew(Task target)
        {
            // Init runs first so the copied attributes land on the new identity. Executors are not
            // copied, and target's existing executors are not removed.
            target.Init();
            CopyAttributeTo(target, true, false);
            target.Creator = Creator;
            DoCloneVariables(target);
        }

        /// <summary>
        /// Copies this task with its executors into target: as a new task (asNew) or as the same one (ID and status kept).
        /// </summary>
        public void CloneTo(Task target, bool asNew)
        {
            // Result and Remark are not part of the attribute copy. Executors are added only when
            // target lacks their ID.
            CopyAttributeTo(target, true, true);
            target.Creator = Creator;
            DoCloneVariables(target);
            if (asNew)
            {
                // Init runs after the copy so target gets a new ID. Its executor shares are
                // reopened as Active.
                target.Init();
                foreach (TaskExecutor e in target.Executors)
                {
                    e.Status = TaskStatus.Active;
                    e.EndTime = null;
                }
                return;
            }
            // The identity setters are private, so only this class can carry an ID over to another
            // task.
            target.ID = ID;
            target.CreateTime = CreateTime;
            target.EndTime = EndTime;
            target.IsNew = IsNew;
            target.Status = Status;
            target.Terminator = Terminator;
        }

        private void DoCloneVariables(Task target)
        {
            foreach (TaskVariable v in Variables)
                v.Clone().Task = target;
        }

        /// <summary>
        /// A copy of the whole task graph this task belongs to (same IDs, states, executors, variables, links and
        /// tokens): a preview runs on it and leaves the real tasks as they are. Returns the copy of this task.
        /// </summary>
        public Task CopyGraph()
        {
            Task root = this;
            // Climbs through independent parents too, so the copy covers the whole tree.
            while (root.Parent != null)
                root = root.Parent;
            Dictionary<Task, Task> map = new Dictionary<Task, Task>();
            root.DoCopyTree(null, map);
            foreach (var pair in map)
            {
                // Every Prevs/Nexts entry must lie in the same tree. Otherwise the map lookup
                // throws KeyNotFoundException.
                pair.Value.Prevs.AddRange(pair.Key.Prevs.ConvertAll(t => map[t]));
                pair.Value.Nexts.AddRange(pair.Key.Nexts.ConvertAll(t => map[t]));
                // Tokens are copied only after the map holds every task; the full map is passed to
                // CopyTo.
                foreach (TaskToken token in pair.Key.Tokens)
                    token.CopyTo(pair.Value, map);
            }
            return map[this];
        }

        private void DoCopyTree(Task parent, Dictionary<Task, Task> map)
        {
            Task copy = new Task(false);
            CloneTo(copy, false);
            // CloneTo does not copy these. Tips and Prophets entries are shared with the original,
            // not cloned.
            copy.Result = Result;
            copy.Remark = Remark;
            copy.Tips.AddRange(Tips);
            copy.Prophets.AddRange(Prophets);
            // Keeps the parallel/independent distinction. Inheriting here changes nothing, because
            // the copy already holds the parent's values and attributes.
            if (IsParallel)
                copy.Parent = parent;
            else
                copy.SetParentOnly(parent);
            map[this] = copy;
            foreach (Task child in Children)
                child.DoCopyTree(copy, map);
        }

        /// <summary>
        /// Pushes the display attributes of this task to its parallel children.
        /// </summary>
        public void AppChangeToChildren()
        {
            foreach (Task c in Children)
            {
                if (!c.IsParallel)
                    continue;
                // These are overwritten unconditionally, even with null or empty values. Attribute
                // keys are added or replaced but never removed.
                c.Topics = Topics;
                c.Content = Content;
                c.Priority = Priority;
                c.LimitTime = LimitTime;
                c.TipsMode = TipsMode;
                c.URL = URL;
                c.URLTemplate = URLTemplate;
                foreach (var a in Attributes)
                    c.Attributes[a.Key] = a.Value;
                c.AppChangeToChildren();
            }
        }

        #endregion

        #region Executors

        public TaskExecutor Creator { get; private set; }

        public TaskExecutor Terminator { get; private set; }

        public void SetCreator(TaskExecutor executor)
        {
            // Stores a clone, so later changes to the argument do not reach the task.
            Creator = executor == null ? null : executor.Clone();
        }

        /// <summary>
        /// Makes executor the current (first) executor of the task, adding it when it is not one yet.
        /// </summary>
        public void SetExecutor(TaskExecutor executor)
        {
            // A null executor is ignored. An existing share moves to the front and keeps its
            // status. A new one is cloned and set Active.
            if (executor == null)
                return;
            TaskExecutor own = TryGetExecutor(executor.ID);
            if (own == null)
                own = DoNewShare(executor);
            else
                Executors.Remove(own);
            Executors.Insert(0, own);
        }

        /// <summary>
        /// Adds executor to the task's executors unless it is one already.
        /// </summary>
        public void AddExecutor(TaskExecutor executor)
        {
            if (executor != null && TryGetExecutor(executor.ID) == null)
                Executors.Add(DoNewShare(executor));
        }

        private static TaskExecutor DoNewShare(TaskExecutor executor)
        {
            TaskExecutor share = executor.Clone();
            share.Status = TaskStatus.Active;
            share.EndTime = null;
            return share;
        }

        /// <summary>
        /// The current executor: the first open one, else the first one, else the creator.
        /// </summary>
        public TaskExecutor GetExecutor()
        {
            TaskExecutor e = Executors.Find(x => x.Status == TaskStatus.Active);
            if (e == null && Executors.Count > 0)
                e = Executors[0];
            return e ?? Creator;
        }

        public TaskExecutor GetTerminator()
        {
            return Terminator;
        }

        /// <summary>
        /// The creator of the root process task.
        /// </summary>
        public TaskExecutor GetSponsor()
        {
            Task t = this;
            while (t.Parent != null)
                t = t.Parent;
            return t.Creator;
        }

        /// <summary>
        /// The task has executors, itself or through its per-executor sub-tasks.
        /// </summary>
        public bool HaveExecutor
        {
            // Recurses through parallel SubTask children, so nesting at any depth counts.
            get { return Executors.Count > 0 || Children.Exists(c => c.IsParallel && c.Kind == TaskKind.SubTask && c.HaveExecutor); }
        }

        /// <summary>
        /// ID of the executor who handled the task itself; empty when it has no executors of its own (sub-tasks).
        /// </summary>
        public string ExecutorFullID
        {
            get
            {
                if (Executors.Count == 0)
                    return "";
                // The terminator wins only when it is also one of the task's own executors.
                if (Terminator != null && TryGetExecutor(Terminator.ID) != null)
                    return Terminator.ID;
                return Executors[0].ID;
            }
        }

        /// <summary>
        /// Collects the executors whose share has that status (null: all), with those of the per-executor
        /// sub-tasks (withChildren), as copies (copy) or the task's own objects.
        /// </summary>
        public void GetExecutors(List<TaskExecutor> result, TaskStatus? status = null, bool withChildren = true, bool copy = true)
        {
            foreach (TaskExecutor e in Executors)
                if ((status == null || e.Status == status) && !result.Exists(r => r.ID == e.ID))
                    result.Add(copy ? e.Clone() : e);
            if (!withChildren)
                return;
            foreach (Task c in Children)
                if (c.IsParallel && c.Kind == TaskKind.SubTask)
                    c.GetExecutors(result, status, true, copy);
        }

        /// <summary>
        /// A task nobody was assigned to goes to its creator.
        /// </summary>
        public void CheckExecutor()
        {
            if (!HaveExecutor && Creator != null)
                SetExecutor(Creator);
        }

        public void SetUrgers(List<TaskExecutor> urgers)
        {
            Urgers.Clear();
            CopyExecutors(urgers, Urgers);
        }

        public void SetUrgers2(List<TaskExecutor> urgers)
        {
            SetUrgers(urgers);
        }

        #endregion

        #region Life cycle

        /// <summary>
        /// executor finishes the task: his open sub-task when he has one (the task finishes with its last sub-task),
        /// else the task itself with its open parallel children.
        /// </summary>
        public void Finish(TaskExecutor executor, string result)
        {
            // Finishing the share ends only the sub-task. Its DoChildEnded then finishes this task
            // once no parallel child is open.
            Task share = DoFindShare(executor);
            if (share != null)
            {
                share.Finish(executor, result);
                return;
            }
            if (result != null)
                Result = result;
            // record true: an executor who was not assigned is added among the executors with the
            // finish status.
            DoEnd(executor, TaskStatus.Finish, true, true);
        }

        /// <summary>
        /// Finishes the whole task as executor when it is still open.
        /// </summary>
        public void AutoFinish(TaskExecutor executor, string result)
        {
            if (!Active)
                return;
            if (result != null)
                Result = result;
            DoEnd(executor, TaskStatus.Finish, true, true);
        }

        /// <summary>
        /// Finishes the task when it is open and executor may: the task has no executors, or executor is one of them.
        /// </summary>
        public void TryFinish(TaskExecutor executor, string result)
        {
            if (Active && CanFinish(executor))
                Finish(executor, result);
        }

        public bool CanFinish(TaskExecutor executor)
        {
            if (!HaveExecutor)
                return true;
            // With executors present, a null executor may never finish.
            return executor != null && (TryGetExecutor(executor.ID) != null || DoFindShare(executor) != null);
        }

        private Task DoFindShare(TaskExecutor executor)
        {
            if (executor == null)
                return null;
            // Only open, parallel SubTask children holding that executor count.
            return Children.Find(c => c.IsParallel && c.Kind == TaskKind.SubTask && c.Active && c.TryGetExecutor(executor.ID) != null);
        }

        /// <summary>
        /// Ends only this task with status.
        /// </summary>
        public void CompleteSelf(TaskExecutor executor, TaskStatus status)
        {
            DoEnd(executor, status, false, false);
        }

        /// <summary>
        /// Ends this task and its open parallel children with status.
        /// </summary>
        public void Complete2(TaskExecutor executor, TaskStatus status)
        {
            DoEnd(executor, status, false, true);
        }

        /// <summary>
        /// executor takes the task over and ends it (and its open parallel children) with status: forced back.
        /// </summary>
        public void Preempt2(TaskExecutor executor, TaskStatus status)
        {
            // Behaves the same as Preempt3.
            DoEnd(executor, status, true, true);
        }

        /// <summary>
        /// executor takes the task over and ends it (and its open parallel children) with status: forced advance.
        /// </summary>
        public void Preempt3(TaskExecutor executor, TaskStatus status)
        {
            DoEnd(executor, status, true, true);
        }

        public void Cancel(TaskExecutor executor)
        {
            // The canceller is set as Terminator but not added among the executors.
            DoEnd(executor, TaskStatus.Cancel, false, true);
        }

        /// <summary>
        /// Cancels the open tasks that followed this one.
        /// </summary>
        public void CancelNext2(TaskExecutor executor)
        {
            List<Task> nexts = new List<Task>();
            GetActiveNextTasks2(nexts);
            foreach (Task t in nexts)
                t.Cancel(executor);
        }

        /// <summary>
        /// The task waits (Running) for its parallel children; it is active again when the last of them ends.
        /// </summary>
        public void Waited(TaskExecutor executor, string remark)
        {
            if (remark != null)
                Remark = remark;
            Status = TaskStatus.Running;
            // Only this executor's own share is marked Running. A null or unassigned executor
            // leaves the executors as they are.
            TaskExecutor own = executor == null ? null : TryGetExecutor(executor.ID);
            if (own != null)
                own.Status = TaskStatus.Running;
        }

        /// <summary>
        /// Reopens the task when its status is status: READY again (Active for a process task).
        /// </summary>
        public void PlaySelf(TaskStatus status)
        {
            // Reopens only from the given status. Executors in other states, children and IsNew
            // are left unchanged.
            if (Status != status)
                return;
            Status = Kind == TaskKind.Normal ? TaskStatus.Active : TaskStatus.READY;
            Terminator = null;
            EndTime = null;
            foreach (TaskExecutor e in Executors)
            {
                if (e.Status != status)
                    continue;
                e.Status = TaskStatus.Active;
                e.EndTime = null;
            }
        }

        /// <summary>
        /// Ends the task with status as executor (recorded among the executors when record), then its open parallel
        /// children (children), and tells the parent.
        /// </summary>
        protected virtual void DoEnd(TaskExecutor executor, TaskStatus status, bool record, bool children)
        {
            // Status is set before the children are ended. Their calls back to DoChildEnded then
            // find this task closed and do not end it again.
            Status = status;
            Terminator = executor;
            EndTime = DateTime.Now;
            IsNew = false;
            TaskExecutor own = executor == null ? null : TryGetExecutor(executor.ID);
            if (own == null && record && executor != null)
            {
                own = executor.Clone();
                Executors.Add(own);
            }
            if (own != null)
            {
                own.Status = status;
                own.EndTime = EndTime;
            }
            if (children)
                foreach (Task c in Children.ToArray())
                    if (c.IsParallel && c.Active)
                        c.DoEnd(executor, status, false, true);
            // The parent is told last, after this task's own children have ended. A sub-task's
            // finish can in this way end its parent and so on upward.
            if (_parent != null)
                _parent.DoChildEnded(this);
        }

        /// <summary>
        /// A waiting task resumes when its last parallel child ends; a task finishes with its last per-executor sub-task.
        /// </summary>
        protected virtual void DoChildEnded(Task child)
        {
            // Independent children never affect the parent. Nothing happens while any parallel
            // child is still open.
            if (!child.IsParallel || !ChildrenInActive)
                return;
            // A waiting task resumes however its children ended.
            if (Status == TaskStatus.Running)
            {
                Status = TaskStatus.Active;
                Executors.FindAll(e => e.Status == TaskStatus.Running).ForEach(e => e.Status = TaskStatus.Active);
            }
            else if (Active && child.Kind == TaskKind.SubTask && child.Status == TaskStatus.Finish)
                DoEnd(child.Terminator, TaskStatus.Finish, false, false);
        }

        #endregion

        public override string ToString()
        {
            // For example, "P1"/"U2", Kind ACTIVITY, Status READY and Topics "Review" give "P1.U2
            // [ACTIVITY/READY] Review".
            return string.Format("{0} [{1}/{2}] {3}", string.IsNullOrEmpty(UnitFCode) ? ProcessFCode : UnitFCode, Kind, Status, Topics);
        }
    }
}
