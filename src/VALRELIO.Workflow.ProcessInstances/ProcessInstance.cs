/*
 * Runs one process definition, or a subprocess range of one, at run time as a node instance backed
 * by a Task. A static map from definition type names to run-time types lets the creation methods
 * build node instances and handler executors by reflection, attach them to this instance and index
 * them by ID. Starting creates and starts the start-event instance; init fills task metadata and
 * input variables; completion finishes the own task, every still-active node task and the child
 * tasks. Instances form a tree through Parent and Children, which ID lookups walk, and
 * LoadFromTask rebuilds that tree from a stored task hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Scripts;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Process.Activities;
using VALRELIO.Workflow.Process.Events;
using VALRELIO.Workflow.Process.Gatewaies;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process.Tasks;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.ProcessInstances.Events;
using VALRELIO.Workflow.ProcessInstances.Tasks;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.ProcessInstances.Gatewaies;
using VALRELIO.Workflow.ProcessInstances.Activities;
using VALRELIO.Workflow.ProcessInstances.Handlers;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.ProcessInstances
{
    public class ProcessInstance : NodeInstance, ITaskSupport
    {
        /// <summary>
        /// Keyed by the simple Name of the definition type, and every lookup also uses the simple
        /// Name, so a subclass of a registered type is not found unless it is registered itself.
        /// </summary>
        private static Dictionary<string, Type> _types;

        /// <summary>
        /// Fallback task used by the Task property until a task is assigned or loaded.
        /// </summary>
        private Task _privateTask = new Task(true);
        private Task _task = null;
        private ProcessInstance _parent = null;
        /// <summary>
        /// Kept in step with _parent by the Parent setter, which is the only code here that adds or
        /// removes entries.
        /// </summary>
        private List<ProcessInstance> _children = new List<ProcessInstance>();
        /// <summary>
        /// Keyed by instance ID; AddNodeInstance uses Add, so registering a second instance with
        /// the same ID throws.
        /// </summary>
        private Dictionary<string, NodeInstance> _nodeInstances = new Dictionary<string, NodeInstance>();

        /// <summary>
        /// Calling GetTypes here fills the map when the type is first initialized, before any other
        /// member can use it.
        /// </summary>
        static ProcessInstance()
        {
            if (GetTypes() != null)
            {
            }
        }

        public ProcessInstance()
            : base()
        {
            // Process instances begin with the inherited auto-complete flag turned off.
            _autoComplete = false;
        }

        private static void AddType(Type t1, Type t2)
        {
            _types.Add(t1.Name, t2);
        }

        /// <summary>
        /// Built once on first call; the entries are added with Add, so a second type with an
        /// already used simple name throws while the map is being filled.
        /// </summary>
        private static Dictionary<string, Type> GetTypes()
        {
            if (_types == null)
            {
                _types = new Dictionary<string, Type>();

                AddType(typeof(UnitStartHandler), typeof(UnitStartHandlerInstance));
                AddType(typeof(UnitStartHandler2), typeof(UnitStartHandlerInstance2));
                AddType(typeof(UnitInitHandler), typeof(UnitInitHandlerInstance));
                AddType(typeof(UnitCompleteHandler), typeof(UnitCompleteHandlerInstance));
                AddType(typeof(UnitComplete2Handler), typeof(UnitComplete2HandlerInstance));
                AddType(typeof(SkipHandler), typeof(SkipHandlerInstance));
                AddType(typeof(MultiInstanceHandler), typeof(MultiInstanceHandlerInstance));
                AddType(typeof(ProcessInitHandler), typeof(ProcessInitHandlerInstance));
                AddType(typeof(ProcessCompleteHandler), typeof(ProcessCompleteHandlerInstance));
                AddType(typeof(StartRuleHandler), typeof(StartRuleHandlerInstance));
                AddType(typeof(StartRuleHandler2), typeof(StartRuleHandlerInstance2));
                // CallActivityRuleHandler is served by the same executor type as StartRuleHandler.
                AddType(typeof(CallActivityRuleHandler), typeof(StartRuleHandlerInstance));
                AddType(typeof(TipsRuleHandler), typeof(TipsRuleHandlerInstance));
                AddType(typeof(UserRuleHandler), typeof(UserRuleHandlerInstance));
                AddType(typeof(AdvanceRuleHandler), typeof(AdvanceRuleHandlerInstance));
                AddType(typeof(AdvanceRuleHandler2), typeof(AdvanceRuleHandlerInstance2));
                AddType(typeof(BackRuleHandler), typeof(BackRuleHandlerInstance));
                AddType(typeof(JoinRuleHandler), typeof(JoinRuleHandlerInstance));
                AddType(typeof(ForkRuleHandler), typeof(ForkRuleHandlerInstance));
                AddType(typeof(NoticeRuleHandler), typeof(NoticeRuleHandlerInstance));
                AddType(typeof(TransRuleHandler), typeof(TransRuleHandlerInstance));
                AddType(typeof(CCRuleHandler), typeof(CCRuleHandlerInstance));
                AddType(typeof(ApprovalRuleHandler), typeof(ApprovalRuleHandlerInstance));
                AddType(typeof(VoteRuleHandler), typeof(VoteRuleHandlerInstance));
                AddType(typeof(TriggerRuleHandler), typeof(TriggerRuleHandlerInstance));
                AddType(typeof(FreeTaskInitHandler), typeof(FreeTaskInitHandlerInstance));
                AddType(typeof(EndEventInitHandler), typeof(EndEventInitHandlerInstance));
                AddType(typeof(TipsHandler), typeof(TipsHandlerInstance));
                AddType(typeof(ScriptHandler), typeof(ScriptHandlerInstance));
                AddType(typeof(ServiceHandler), typeof(ServiceHandlerInstance));
                AddType(typeof(CatchSignalHandler), typeof(CatchSignalHandlerInstance));
                AddType(typeof(ThrowSignalHandler), typeof(ThrowSignalHandlerInstance));
                AddType(typeof(RefreshHandler), typeof(RefreshHandlerInstance));
                AddType(typeof(ChangeHandler), typeof(ChangeHandlerInstance));
                AddType(typeof(PlayHandler), typeof(PlayHandlerInstance));
                AddType(typeof(ProphetHandler), typeof(ProphetHandlerInstance));
                AddType(typeof(TriggerActionHandler), typeof(TriggerActionHandlerInstance));

                // A process definition maps back to this class, so a Process node met during
                // creation becomes a nested ProcessInstance.
                AddType(typeof(VALRELIO.Workflow.Process.Process), typeof(ProcessInstance));
                AddType(typeof(SequenceFlow), typeof(SequenceFlowInstance));
                AddType(typeof(Transition), typeof(TransitionInstance));
                AddType(typeof(UserTask), typeof(UserTaskInstance));
                AddType(typeof(ApprovalTask), typeof(ApprovalTaskInstance));
                AddType(typeof(VoteTask), typeof(VoteTaskInstance));
                AddType(typeof(StartEvent), typeof(StartEventInstance));
                AddType(typeof(EndEvent), typeof(EndEventInstance));
                AddType(typeof(CatchEvent), typeof(CatchEventInstance));
                AddType(typeof(ThrowEvent), typeof(ThrowEventInstance));

                AddType(typeof(ConditionActivity), typeof(ConditionActivityInstance));
                AddType(typeof(SubProcess), typeof(SubProcessInstance));
                AddType(typeof(CallActivity), typeof(CallActivityInstance));
                AddType(typeof(TipsActivity), typeof(TipsActivityInstance));

                AddType(typeof(ConditionGateway), typeof(ConditionGatewayInstance));
                AddType(typeof(ExclusiveGateway), typeof(ExclusiveGatewayInstance));
                AddType(typeof(ParallelGateway), typeof(ParallelGatewayInstance));
                AddType(typeof(ComplexGateway), typeof(ComplexGatewayInstance));

                AddType(typeof(HandlerTask), typeof(HandlerTaskInstance));
                AddType(typeof(FreeTask), typeof(FreeTaskInstance));
                AddType(typeof(ScriptTask), typeof(ScriptTaskInstance));
                AddType(typeof(ServiceTask), typeof(ServiceTaskInstance));
            }

            return _types;
        }

        /// <summary>
        /// The instance's ID is its task's ID, which is the private task's ID until a task is
        /// assigned.
        /// </summary>
        protected override string DoGetID()
        {
            return Task.ID;
        }

        /// <summary>
        /// A container node, such as a subprocess range set by DoRefreshProcess, supplies its own
        /// start event; any other node falls back to its owning process's start event.
        /// </summary>
        protected Unit DoGetStartEvent()
        {
            if (Node is ProcessNodeContainer)
                return (Node as ProcessNodeContainer).StartEvent;
            else
                return Node.Process.StartEvent;
        }

        /// <summary>
        /// The base start runs first, then the start unit instance is created, which also registers
        /// it in _nodeInstances, and is started with no action.
        /// </summary>
        protected override void DoStart(NodeInstanceAction action)
        {
            base.DoStart(action);

            Unit start = DoGetStartEvent();
            NodeInstance instance = CreateUnitInstance(start);
            instance.Start(null);
        }

        /// <summary>
        /// Only properties with no variable of that ID on the task are handled. The property ID is
        /// first run as a script and the property Value is the fallback. If both give null, an
        /// input property throws INPUT_VARIABLE_EMPTY and any other property is skipped. Otherwise
        /// the result is stored as text and attached to the process task.
        /// </summary>
        protected virtual void DoInitVariable(Task task)
        {
            for (int i = 0; i < Node.Properties.Count; i++)
            {
                Property property = Node.Properties[i];

                if (Task.FindVariableByName(property.ID) == null)
                {
                    var val = RunScript<object>(property.ID);
                    if (val == null)
                        val = RunScript<object>(property.Value);

                    if (val == null)
                    {
                        if (property.IsInput)
                            throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.INPUT_VARIABLE_EMPTY, Node.Name, property.Name);
                    }
                    else
                    {
                        TaskVariable variable = new TaskVariable(true);
                        variable.Name = property.ID;
                        variable.Type = property.Type;
                        variable.Value = val.ToString();
                        variable.Task = Task;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors DoInitVariable for non-input properties, but the values go into the given token
        /// rather than onto the task. A null output property throws OUTPUT_VARIABLE_EMPTY. A
        /// property whose ID already names a task variable is not added to the token at all.
        /// </summary>
        protected virtual void DoOutputVariable(TaskToken token)
        {
            
            for (int i = 0; i < Node.Properties.Count; i++)
            {
                Property property = Node.Properties[i];

                if (property.IsInput)
                    continue;

                if (Task.FindVariableByName(property.ID) == null)
                {
                    var val = RunScript<object>(property.ID);
                    if (val == null)
                        val = RunScript<object>(property.Value);

                    if (val == null)
                    {
                        if (property.IsOutput)
                            throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.OUTPUT_VARIABLE_EMPTY, Node.Name, property.Name);
                    }
                    else
                    {
                        TaskVariable variable = new TaskVariable(true);
                        variable.Name = property.ID;
                        variable.Type = property.Type;
                        variable.Value = val.ToString();
                        token.AddVariable(variable);
                    }
                }
            }
        }

        /// <summary>
        /// FlowID ties a task tree together: a root task uses its own ID, and a nested task copies
        /// its parent's FlowID, so with root A and child B both carry A's ID. Variables are
        /// initialized last, once the metadata is set.
        /// </summary>
        protected virtual void DoInitTask()
        {
            Task.Topics = Node.Container.Name;

            if (Task.Parent == null)
                Task.FlowID = Task.ID;
            else
                Task.FlowID = Task.Parent.FlowID; 

            Task.ProcessCode = this.Process.Code;
            Task.ProcessVersion = this.Process.Version;
            Task.ProcessName = this.Process.Name;
            Task.ModuleFCode = this.Process.ModuleFCode;
            Task.ModuleFName = this.Process.ModuleFName;
            Task.Type = TaskType.Work;
            Task.Kind = TaskKind.Normal;
            Task.Status = TaskStatus.Active;

            DoInitVariable(Task);
        }

        protected override void DoInit(NodeInstanceAction action)
        {            
            DoInitTask();
        }

        /// <summary>
        /// Iterates the copy made by NodeInstanceList, so changes ReallyComplete2 makes to
        /// _nodeInstances do not disturb the loop. Each still-active node task is closed with the
        /// process task's terminator and current status.
        /// </summary>
        private void DoCompleteNodeInstance()
        {
            var instances = NodeInstanceList;
            for (int j = 0; j < instances.Count; j++)
            {
                NodeInstance nodeInstance = instances[j];
                if (nodeInstance is ITaskSupport)
                {
                    Task task = ((ITaskSupport)nodeInstance).Task;
                    if (task.Active)
                    {
                        task.CompleteSelf(Task.GetTerminator(), Task.Status);
                        nodeInstance.ReallyComplete2();
                    }
                }
            }
        }

        /// <summary>
        /// Only active child tasks that have a non-empty ParentID are completed, with the Complete
        /// status.
        /// </summary>
        private void DoCompleteChildren()
        {
            Task task;
            for (int i = 0; i < Task.Children.Count; i++)
            {
                task = Task.Children[i];
                if (task.Active)
                {
                    if (!string.IsNullOrEmpty(task.ParentID))
                        task.Complete2(Task.GetTerminator(), TaskStatus.Complete);
                }
            }
        }

        /// <summary>
        /// Does nothing once the task is inactive; the auto flag chooses between AutoFinish and
        /// TryFinish, both using the task's executor.
        /// </summary>
        private void DoCompleteTask(bool auto)
        {
            if (Task.Active)
            {
                if (auto)
                    Task.AutoFinish(Task.GetExecutor(), null);
                else
                    Task.TryFinish(Task.GetExecutor(), null);
            }
        }

        /// <summary>
        /// The own task finishes first, so the status that DoCompleteNodeInstance copies onto the
        /// remaining node tasks is read after that finish. Child tasks are closed after the node
        /// tasks, and the base completion runs last.
        /// </summary>
        protected override void DoComplete(NodeInstanceAction action)
        {
            DoCompleteTask(false);
            DoCompleteNodeInstance();
            DoCompleteChildren();

            base.DoComplete(action);
        }

        /// <summary>
        /// Unlike DoComplete, this path leaves the child tasks untouched.
        /// </summary>
        protected override void DoAutoComplete(NodeInstanceAction action)
        {
            DoCompleteTask(true);
            DoCompleteNodeInstance();

            base.DoAutoComplete(action);
        }

        /// <summary>
        /// True when no task-bearing node instance is active; instances without ITaskSupport are
        /// ignored, and an empty map also gives true.
        /// </summary>
        private bool DoNodeInstanceInActive()
        {
            NodeInstance instance;
            Task task;
            foreach (var item in _nodeInstances)
            {
                instance = item.Value;
                if (instance is ITaskSupport)
                {
                    task = (instance as ITaskSupport).Task;
                    if (task.Active)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// When the task reports all children inactive, the node instance scan is skipped.
        /// </summary>
        public override bool CanComplete()
        {
            if (Task.ChildrenInActive)
                return true;

            return DoNodeInstanceInActive();
        }

        public override void ReallyComplete(List<Node> toNodes = null)
        {
            base.ReallyComplete(toNodes);
        }

        /// <summary>
        /// Chooses the executor by the handler's simple type name. An unknown name throws
        /// UNKNOW_HANDLER_TYPE, and a mapped type that is not a HandlerExecutor makes the cast
        /// throw.
        /// </summary>
        public virtual HandlerExecutor CreateHandlerExecutor(IHandler handler)
        {
            Type type;
            String name = handler.GetType().Name;
            if (GetTypes().TryGetValue(name, out type))
            {
                return (HandlerExecutor)Activator.CreateInstance(type);
            }
            else
            {
                throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.UNKNOW_HANDLER_TYPE, handler.GetType().ToString());
            }
        }

        /// <summary>
        /// A unit whose task has no parent is hooked under this process's task, linking the task
        /// tree; a parent that is already set is kept.
        /// </summary>
        public void AddNodeInstance(NodeInstance instance)
        {
            if (instance is UnitInstance)
            {
                UnitInstance info = ((UnitInstance)instance);
                if (info.Task.Parent == null)
                    info.Task.Parent = Task;
            }

            _nodeInstances.Add(instance.ID, instance);
        }

        /// <summary>
        /// ProcessInstance and Node are set before the delegate runs, and the delegate runs before
        /// registration. So anything it sets, such as the task bound by CreateUnitInstanceByTask,
        /// is in place when instance.ID is read as the key and when AddNodeInstance checks the
        /// task's parent.
        /// </summary>
        protected NodeInstance DoCreateNodeInstance(Node node, NodeInstanceDelegate dgt = null)
        {
            NodeInstance instance = null;

            Type type;
            String name = node.GetType().Name;
            if (GetTypes().TryGetValue(name, out type))
            {
                instance = (NodeInstance)Activator.CreateInstance(type);
            }
            else
            {
                throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.UNKNOW_UNIT_TYPE, node.GetType().ToString());
            }

            instance.ProcessInstance = this;
            instance.Node = node;
            if (dgt == null)
            {
                AddNodeInstance(instance);
            }
            else
            {
                dgt(instance);
                AddNodeInstance(instance);
            }
            return instance;
        }

        /// <summary>
        /// The cast throws if the node's mapped type is not a UnitInstance.
        /// </summary>
        public virtual UnitInstance CreateUnitInstance(Unit unit, NodeInstanceDelegate dgt = null)
        {
            return (UnitInstance)DoCreateNodeInstance(unit, dgt);
        }

        public virtual TransitionInstance CreateTransitionInstance(Transition transition)
        {
            return (TransitionInstance)DoCreateNodeInstance(transition, null);
        }

        public virtual NodeInstance CreateNodeInstance(Node node)
        {
            return DoCreateNodeInstance(node, null);
        }

        /// <summary>
        /// An instance found under the ID but of the wrong type is reported as not found, with null
        /// output.
        /// </summary>
        private bool DoTryGetNodeInstanceByID<T>(String id, out NodeInstance instance)
            where T : NodeInstance
        {
            if (_nodeInstances.TryGetValue(id, out instance))
            {
                if (instance is T)
                    return true;
                else
                {
                    instance = null;
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks up the ancestors one level at a time, checking only each ancestor's own map and
        /// not its other children.
        /// </summary>
        private bool DoTryGetNodeInstanceByIDInParent<T>(String id, out NodeInstance instance)
            where T : NodeInstance
        {
            if (this.Parent == null)
            {
                instance = null;
                return false;
            }

            if (Parent.DoTryGetNodeInstanceByID<T>(id, out instance))
                return true;

            if (Parent.DoTryGetNodeInstanceByIDInParent<T>(id, out instance))
                return true;

            return false;
        }

        /// <summary>
        /// Depth-first through the descendants; the first match wins.
        /// </summary>
        private bool DoTryGetNodeInstanceByIDInChildren<T>(String id, out NodeInstance instance)
            where T : NodeInstance
        {
            for (int i = 0; i < _children.Count; i++)
            {
                ProcessInstance child = _children[i];

                if (child.DoTryGetNodeInstanceByID<T>(id, out instance))
                    return true;

                if (child.DoTryGetNodeInstanceByIDInChildren<T>(id, out instance))
                    return true;
            }

            instance = null;
            return false;
        }

        /// <summary>
        /// Searches this instance, then its ancestors, then its descendants. A node instance that
        /// lives only in a sibling process is not found and gives default, as does any miss when
        /// inTree is false.
        /// </summary>
        public T TryGetNodeInstanceByID<T>(String id, bool inTree = true)
            where T : NodeInstance
        {
            NodeInstance instance = null;
            if (this.DoTryGetNodeInstanceByID<T>(id, out instance))
                return (T)instance;

            if (inTree)
            {
                if (this.DoTryGetNodeInstanceByIDInParent<T>(id, out instance))
                    return (T)instance;

                if (this.DoTryGetNodeInstanceByIDInChildren<T>(id, out instance))
                    return (T)instance;

                return default(T);
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Same search as TryGetNodeInstanceByID, but a miss throws NOT_FOUND_NODE_INSTANCE instead
        /// of returning null.
        /// </summary>
        public T GetNodeInstanceByID<T>(String id, bool inTree = true)
            where T : NodeInstance
        {
            T instance = this.TryGetNodeInstanceByID<T>(id, inTree);
            if (instance == null)
            {
                throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NOT_FOUND_NODE_INSTANCE, id);
            }

            return instance;
        }

        /// <summary>
        /// Finds the unit instance registered under the task's ID anywhere in the tree, or null.
        /// </summary>
        public UnitInstance TryGetUnitInstanceByTask(Task task)
        {
            return TryGetNodeInstanceByID<UnitInstance>(task.ID, true);
        }

        public UnitInstance GetUnitInstanceByTask(Task task)
        {
            return GetNodeInstanceByID<UnitInstance>(task.ID, true);
        }

        /// <summary>
        /// Exposes the live map; NodeInstanceList returns a copy instead.
        /// </summary>
        public Dictionary<String, NodeInstance> NodeInstances
        {
            get { return _nodeInstances; }
        }

        public List<NodeInstance> NodeInstanceList
        {
            get
            {
                List<NodeInstance> list = new List<NodeInstance>();

                foreach (var item in _nodeInstances)
                    list.Add(item.Value);

                return list;
            }
        }

        /// <summary>
        /// A token with no flow gets an empty Owner; otherwise the flow's code identifies it. The
        /// token is always bound to the process task.
        /// </summary>
        public virtual TaskToken CreateToken(SequenceFlow flow = null)
        {
            TaskToken token = new TaskToken(true);
            if (flow == null)
                token.Owner = "";
            else
                token.Owner = flow.Code;
            token.Task = Task;

            return token;
        }

        /// <summary>
        /// Output variables are gathered into a new token and only its variable list is returned.
        /// </summary>
        public List<TaskVariable> GetOutputVariables()
        {
            TaskToken token = new TaskToken(true);
            DoOutputVariable(token);
            return token.Variables;
        }

        /// <summary>
        /// Setting null makes the getter fall back to the private task again.
        /// </summary>
        public Task Task
        {
            get { return _task == null ? _privateTask : _task; }
            set { _task = value; }
        }

        /// <summary>
        /// Detaches from the old parent's child list before joining the new one, so each instance
        /// appears in at most one parent's list; reassigning the same parent moves it to the end of
        /// the list.
        /// </summary>
        public ProcessInstance Parent
        {
            get { return _parent; }
            set
            {
                if (_parent != null)
                    _parent._children.Remove(this);

                _parent = value;

                if (_parent != null)
                    _parent._children.Add(this);
            }
        }

        public List<ProcessInstance> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Linear scan that compares each child's task ID and returns null when none matches.
        /// </summary>
        public ProcessInstance TryGetChildByID(String id)
        {
            for (int i = 0; i < Children.Count; i++)
                if (Children[i].Task.ID.Equals(id))
                    return Children[i];

            return null;
        }

        public bool Active
        {
            get { return this.Task.Active; }
        }

        /// <summary>
        /// The delegate binds the stored task before registration, so the instance is keyed by that
        /// task and its existing parent link is kept. The unit is resolved from task.UnitCode in
        /// this process.
        /// </summary>
        private UnitInstance CreateUnitInstanceByTask(Task task)
        {
            NodeInstanceDelegate dgt = delegate(NodeInstance nodeInstance)
            {
                ((UnitInstance)(nodeInstance)).Task = task;
            };

            Unit unit = this.Process.GetUnitByID(task.UnitCode, true);
            return CreateUnitInstance(unit, dgt);
        }

        /// <summary>
        /// Factory used whenever the loaders need a new process instance; Node may be left null.
        /// </summary>
        public virtual ProcessInstance CreateProcessInstance(VALRELIO.Workflow.Process.Process process = null)
        {
            return new ProcessInstance { Node = process };
        }


        /// <summary>
        /// Only applies when parent and child share one definition. If the unit that owns the
        /// child's parent task is a SubProcess, the child runs over that subprocess's Range instead
        /// of the whole process. A missing parent task or an empty UnitCode leaves the child
        /// unchanged.
        /// </summary>
        private void DoRefreshProcess(ProcessInstance parent, ProcessInstance child)
        {
            if (parent.Process == child.Process)
            {
                Task parentTask = child.Task.GetParent();
                if (parentTask == null)
                    return;
                if (string.IsNullOrEmpty(parentTask.UnitCode))
                {
                    return;
                }

                Node parentNode = parent.Process.GetNodeByID<Node>(parentTask.UnitCode, true);
                if (parentNode is SubProcess)
                    child.Node = ((SubProcess)parentNode).Range;
            }
        }

        /// <summary>
        /// Reuses this definition when the task's ProcessFCode equals its FullCode; otherwise
        /// fetches the definition by code and version from ProcessContextManager.
        /// </summary>
        private VALRELIO.Workflow.Process.Process DoGetProcess(Task task)
        {
            VALRELIO.Workflow.Process.Process process = null;
            if (this.Process.FullCode.Equals(task.ProcessFCode))
                process = this.Process;
            else
                process = ProcessContextManager.GetProcess(task.ProcessCode, task.ProcessVersion);

            return process;
        }

        /// <summary>
        /// The child and parent flags limit recursion to one direction. Children load with (true,
        /// false) and only go down, parents load with (false, true) and only go up, so loading
        /// never turns back on itself.
        /// </summary>
        private ProcessInstance DoLoadProcessInstance(Task task, bool child, bool parent)
        {
            VALRELIO.Workflow.Process.Process process = null;
            if (this.Process.FullCode.Equals(task.ProcessFCode))
                process = this.Process;
            else
                process = ProcessContextManager.GetProcess(task.ProcessCode, task.ProcessVersion);

            ProcessInstance instance = CreateProcessInstance(process);
            instance.DoLoadFromTask(task, child, parent);

            return instance;
        }

        private void DoLoadChildProcessInstance2(Task task)
        {
            ProcessInstance instance = DoLoadProcessInstance(task, true, false);
            instance.Parent = this;

            DoRefreshProcess(this, instance);
        }

        /// <summary>
        /// Only Normal-kind tasks under a unit task are loaded as child process flows.
        /// </summary>
        private void DoLoadChildProcessInstance(Task task)
        {
            Task child;
            for (int i = 0; i < task.Children.Count; i++)
            {
                child = task.Children[i];
                if (child.Kind == TaskKind.Normal)
                    DoLoadChildProcessInstance2(child);
            }
        }

        /// <summary>
        /// The parent is loaded without its children, and this instance is attached via Parent. The
        /// loop then loads the parent's other child flows, skipping this.Task so the current
        /// instance is not created a second time.
        /// </summary>
        private void DoLoadParentProcessInstance(Task task)
        {
            ProcessInstance instance = DoLoadProcessInstance(task, false, true);
            Parent = instance;

            DoRefreshProcess(instance, this);

            Task child;
            for (int i = 0; i < task.Children.Count; i++)
            for (int j = 0; j < task.Children[i].Children.Count; j++) // child processes hang under the parent's unit tasks
            {
                child = task.Children[i].Children[j];
                if (child.Kind == TaskKind.Normal)
                {
                    if (child == this.Task)
                        continue;
                    instance.DoLoadChildProcessInstance2(child);
                }
            }
        }

        /// <summary>
        /// _task is set before any unit instance is created. Child tasks with an empty UnitCode are
        /// not units and are skipped. Upward loading stops quietly when the flag is off, the task
        /// has no parent, or the parent resolves to no flow task.
        /// </summary>
        private void DoLoadFromTask(Task flowTask, bool child, bool parent)
        {
            _task = flowTask;

            Task task;
            for (int i = 0; i < _task.Children.Count; i++)
            {
                task = flowTask.Children[i];
                if (string.IsNullOrEmpty(task.UnitCode))
                    continue;

                CreateUnitInstanceByTask(task);
                if (child)
                    DoLoadChildProcessInstance(task);
            }


            if (!parent)
                return;

            if (_task.Parent == null)
                return;

            Task parentTask = _task.Parent.GetFlowTask();
            if (parentTask == null)
                return;

            DoLoadParentProcessInstance(parentTask);
        }

        /// <summary>
        /// Any task of the flow is first reduced to its flow task, then the tree is loaded in both
        /// directions. Node must be set beforehand, because units are resolved through
        /// this.Process.
        /// </summary>
        public void LoadFromTask(Task task)
        {
            Task flowTask = task.GetFlowTask();
            DoLoadFromTask(flowTask, true, true);
        }

        /// <summary>
        /// Only this instance's own map is checked, and matches are appended to the caller's list
        /// without clearing it.
        /// </summary>
        public void MatchNodeInstances(MatchNodeInstanceDelegate dgt, List<NodeInstance> instances)
        {
            NodeInstance instance;
            foreach (var item in _nodeInstances)
            {
                instance = item.Value;
                if (dgt(instance))
                    instances.Add(instance);
            }
        }

        /// <summary>
        /// Matches by reference equality on the definition node.
        /// </summary>
        public List<NodeInstance> GetNodeInstancesByNode(Node node)
        {
            MatchNodeInstanceDelegate dgt = delegate(NodeInstance instance)
            {
                return instance.Node == node;
            };

            var list = new List<NodeInstance>();
            MatchNodeInstances(dgt, list);
            return list;
        }
    }
}
