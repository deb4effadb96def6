/*
 * Runtime instance of a workflow node. Each lifecycle call becomes an action run by this executor,
 * with the instance's DoX hooks plugged in as the action's delegates. Start runs a start action
 * whose work is a nested Init and whose follow-up may call Complete; Complete runs a complete
 * action that carries optional target nodes. Each finished action raises a signal of its own name.
 * Signals start new instances for catcher nodes, optionally run listeners, may climb through
 * parent process instances and turn the completion of a running task into finish.
 */
namespace VALRELIO.Workflow.ProcessInstances
{
    using System.Collections.Generic;
    using VALRELIO.Workflow.Common.Actions;
    using VALRELIO.Workflow.Common.Context;
    using VALRELIO.Workflow.ProcessInstances.Actions;
    using VALRELIO.Workflow.Process;
    using VALRELIO.Workflow.Process.Common;
    using VALRELIO.Workflow.Tasks;

    /// <summary>
    /// 流程实例节点
    /// </summary>
    public abstract class NodeInstance : ActionExecutorImpl
    {
        /// <summary>
        /// Holds the actual definition, while Node holds the copy; when this is null, ReallyNode
        /// falls back to Node.
        /// </summary>
        protected Node _reallyNode;

        protected Node _node;

        protected ProcessInstance _processInstance;

        private ScriptEngine _scriptEngine;

        /// <summary>
        /// Built once by the Listeners getter and then reused.
        /// </summary>
        private List<IListener> _listeners;

        /// <summary>
        /// On by default, so a started node completes itself once its start action is accepted.
        /// </summary>
        protected bool _autoComplete = true;

        /// <summary>
        /// 取ID
        /// </summary>
        /// <returns>ID</returns>
        protected abstract string DoGetID();

        protected override IListenerExecutor DoCreateListenerExecutor()
        {
            // Each executor is bound to this instance, whose script engine evaluates listener
            // conditions.
            return new NodeInstanceListenerExecutor() { NodeInstance = this };
        }

        /// <summary>
        /// 获取标识
        /// </summary>
        public string ID
        {
            get { return DoGetID(); }
        }

        /// <summary>
        /// 获取或设置流程实例
        /// </summary>
        public ProcessInstance ProcessInstance
        {
            get
            {
                // With no assigned process instance, a ProcessInstance acts as its own, and any
                // other node instance returns null.
                if (_processInstance == null)
                {
                    if (this is ProcessInstance)
                        return (ProcessInstance)this;
                    return null;
                }
                return _processInstance;
            }
            set { _processInstance = value; }
        }

        /// <summary>
        /// 结束后自动提交
        /// </summary>
        public bool AutoComplete
        {
            get { return _autoComplete; }
            set { _autoComplete = value; }
        }


        /// <summary>
        /// 对应的节点，_reallyNode为实际定义，_node为定义的拷贝
        /// </summary>
        public Node Node
        {
            get { return _node; }
            set { _node = value; }
        }

        /// <summary>
        /// 对应的实际节点
        /// </summary>
        public Node ReallyNode
        {
            get
            {
                if (_reallyNode == null)
                    return Node;
                return _reallyNode;
            }
            set { _reallyNode = value; }
        }

        /// <summary>
        /// Process
        /// </summary>
        public Process Process
        {
            get
            {
                // A process node is its own process; other nodes report the process they belong
                // to.
                if (_node == null)
                    return null;
                if (_node is Process)
                    return (Process)_node;
                return _node.Process;
            }
        }


        /// <summary>
        /// 是否可以启动
        /// </summary>
        public virtual bool CanStart()
        {
            return true;
        }

        /// <summary>
        /// 启动
        /// </summary>
        /// <param name="token">标识处理令牌</param>
        public void Start(TaskToken token = null)
        {
            // If CanStart returns false, Start does nothing.
            if (!CanStart())
                return;
            ReallyStart(token);
        }

        protected virtual void DoStart(NodeInstanceAction action)
        {
            // The default start work is a nested init action.
            Init();
        }

        protected virtual void DoAfterStart(NodeInstanceAction action)
        {
            // Needs both AutoComplete and an accepted action; it runs after the start signal,
            // because AfterRecover follows that signal.
            if (_autoComplete && action.Accept)
            {
                DoAutoComplete(action);
            }
        }

        protected virtual void DoAutoComplete(NodeInstanceAction action)
        {
            Complete();
        }

        /// <summary>
        /// 加上行为再进入
        /// </summary>
        public virtual void ReallyStart(TaskToken token)
        {
            // DoStart does the work, the action then signals start, and DoAfterStart may complete
            // the node; the token is kept in the action context for these hooks.
            NodeInstanceAction action = new StartNodeInstanceAction();
            action.NodeInstance = this;
            action.Token = token;
            action.ExecuteRecover = DoStart;
            action.AfterRecover = DoAfterStart;
            Execute(action);
        }

        protected virtual void DoInit(NodeInstanceAction action)
        {
        }

        protected virtual void DoAfterInit(NodeInstanceAction action)
        {
        }

        public void Init()
        {
            // Same pattern without a token: DoInit runs, the action signals init, then DoAfterInit
            // runs.
            NodeInstanceAction action = new InitNodeInstanceAction();
            action.NodeInstance = this;
            action.ExecuteRecover = DoInit;
            action.AfterRecover = DoAfterInit;
            Execute(action);
        }

        /// <summary>
        /// 完成方法
        /// </summary>
        protected virtual void DoComplete(NodeInstanceAction action)
        {
        }

        /// <summary>
        /// 完成后执行的方法
        /// </summary>
        protected virtual void DoAfterComplete(NodeInstanceAction action)
        {
        }

        public virtual bool CanComplete()
        {
            return true;
        }

        /// <summary>
        /// 提交
        /// </summary>
        public void Complete(List<Node> toNodes = null)
        {
            // If CanComplete returns false, Complete does nothing; ReallyComplete bypasses this
            // check.
            if (!CanComplete())
                return;
            ReallyComplete(toNodes);
        }

        public void CompleteSelfOnly()
        {
            // An empty list, unlike the null default, gives the complete action an explicit empty
            // ToNodes.
            List<Node> toNodes = new List<Node>();
            Complete(toNodes);
        }

        /// <summary>
        /// 提交２
        /// </summary>
        public virtual void ReallyComplete(List<Node> toNodes = null)
        {
            NodeInstanceAction action = new CompleteNodeInstanceAction();
            action.NodeInstance = this;
            // toNodes may be null; DoComplete and DoAfterComplete read it back through
            // action.ToNodes.
            action.ToNodes = toNodes;
            action.ExecuteRecover = DoComplete;
            action.AfterRecover = DoAfterComplete;
            Execute(action);
        }

        public void ReallyComplete2()
        {
            // Like CompleteSelfOnly, but it skips CanComplete.
            List<Node> toNodes = new List<Node>();
            ReallyComplete(toNodes);
        }

        /// <summary>
        /// 取截获
        /// </summary>
        /// <param name="name">名称</param>
        private void GetContainerCatchers(string name, List<Node> nodes)
        {
            List<Node> result = new List<Node>();
            Node container;
            // A node that is its own container is the top, so the walk starts above ReallyNode and
            // stops at the first self-contained node.
            if (ReallyNode.Container == ReallyNode)
                container = null;
            else
                container = ReallyNode.Container;
            while (container != null)
            {
                container.GetCatchers(name, result);
                // result is cleared at each level and merged into nodes without duplicates, so
                // catchers keep their nearest-first order.
                for (int i = 0; i < result.Count; i++)
                {
                    if (nodes.Contains(result[i]))
                        continue;
                    nodes.Add(result[i]);
                }
                if (container == container.Container)
                    container = null;
                else
                    container = container.Container;
                result.Clear();
            }
        }


        private void GetParentCatchers(string name, List<Node> nodes)
        {
            List<Node> result = new List<Node>();
            var parent = ProcessInstance;
            while (parent != null)
            {
                Node node;
                // A process instance without a parent task adds only its own process's catchers.
                // Otherwise the unit named by the parent task's UnitCode in the parent process is
                // checked before this process, and the walk then moves to the parent instance.
                if (parent.Task.Parent == null)
                {
                    // root process instance
                    parent.Process.GetCatchers(name, result);
                }
                else
                {
                    node = parent.Parent.Process.GetUnitByID(parent.Task.Parent.UnitCode, true);
                    node.GetCatchers(name, result);
                    parent.Process.GetCatchers(name, result);
                }
                for (int i = 0; i < result.Count; i++)
                {
                    if (nodes.Contains(result[i]))
                        continue;
                    nodes.Add(result[i]);
                }
                parent = parent.Parent;
                result.Clear();
            }
        }

        /// <summary>
        /// 取截获
        /// </summary>
        /// <param name="name">名称</param>
        /// <returns>结点列表</returns>
        private List<Node> GetCatchers(string name)
        {
            List<Node> result = new List<Node>();
            // Only the really node's own catchers are consulted here.
            ReallyNode.GetCatchers(name, result);
            return result;
        }

        private void GetListener(string name, Node node, List<IListener> listeners)
        {
            // Keeps only the listeners whose Action exactly equals the signal name.
            for (int i = 0; i < node.Listeners.Count; i++)
                if (node.Listeners[i].Action.Equals(name))
                    listeners.Add(node.Listeners[i]);
        }

        private List<IListener> GetListeners(string name)
        {

            List<IListener> result = new List<IListener>();
            GetListener(name, ReallyNode, result);
            return result;
        }

        private void DoSelfSignal(IContext context, string name, object data = null, bool listener = false)
        {
            // For each catcher node of this signal, the process instance creates a new node
            // instance and starts it, which with AutoComplete may cascade into further completes
            // and signals.
            var result = GetCatchers(name);
            for (int i = 0; i < result.Count; i++)
            {
                NodeInstance nodeInstance = ProcessInstance.CreateNodeInstance(result[i]);
                nodeInstance.Start();
            }

            if (listener)
            {
                var listeners = GetListeners(name);
                if (listeners == null) return;
                if (listeners.Count == 0) return;
                IListenerExecutor executor = DoCreateListenerExecutor();
                // The executor reuses the action that owns the context, so listeners see the
                // action that raised the signal; that owner must be an IAction.
                executor.Action = (IAction)context.Owner;
                executor.Execute(listeners);
            }
        }

        private void DoParentSignal(IContext context, string name, object data = null, bool listener = false)
        {
            // A process instance is its own ProcessInstance, so nothing propagates from it here.
            if (ProcessInstance == this)
            {
                // 根流程
            }
            else
            {
                // The owning process instance is signalled without further propagation. Then the
                // parent-task node in the parent process instance is signalled with propagation
                // on, so the signal climbs one process level per step until it reaches a root.
                ProcessInstance.DoSignal(context, name, data, false, listener);
                var instance = ProcessInstance;
                if (instance.Task.Parent == null)
                {
                    return;
                }
                NodeInstance nodeInstance = instance.Parent.GetNodeInstanceByID<NodeInstance>(instance.Task.Parent.ID, true);
                nodeInstance.DoSignal(context, name, data, true, listener);
            }
        }

        private void DoSignal(IContext context, string name, object data = null, bool parent = false, bool listener = false)
        {
            // Runs own catchers and listeners first, then parents, then the task check.
            DoSelfSignal(context, name, data, listener);
            if (parent)
                DoParentSignal(context, name, data, listener);
            if (this is ITaskSupport)
            {
                Task task = ((ITaskSupport)this).Task;
                // Completing a task-backed node whose task is still Running also raises finish
                // with listeners on, which runs the finish catchers and finish listeners of its
                // really node.
                if (name.Equals("complete")) // 子任务完成
                {
                    if (task.Status == TaskStatus.Running)
                        DoSignal(context, "finish", data, parent, true);
                }
            }
        }

        public virtual void ReallySignal(IContext context, string name, object data = null, bool parent = false, bool listener = false)
        {
            // The lifecycle actions call this with listeners off, while SignalNodeInstanceAction
            // turns them on.
            DoSignal(context, name, data, parent, listener);
        }

        /// <summary>
        /// 启动信号
        /// </summary>
        /// <param name="name">信号名</param>
        /// <param name="data">数据</param>
        public object Signal(string name, object data = null)
        {
            SignalNodeInstanceAction action = new SignalNodeInstanceAction();
            action.Signal = name;
            action.Data = data;
            action.NodeInstance = this;
            Execute(action);
            // Returns whatever the signal action set or found under return in its context, or null
            // if neither exists.
            return action.Return;
        }

        /// <summary>
        /// 取脚本引擎
        /// </summary>
        public ScriptEngine ScriptEngine
        {
            get
            {
                // Created on first use and bound to this instance, so all scripts of one node
                // instance share one engine.
                if (_scriptEngine == null)
                {
                    _scriptEngine = new ScriptEngine();
                    _scriptEngine.NodeInstance = this;
                }
                return _scriptEngine;
            }
        }

        public T RunScript<T>(string script)
        {
            return ScriptEngine.RunScript<T>(script);
        }

        public bool RunScriptByBool(string script)
        {
            // An empty script counts as true, and literal true or false in any letter case skips
            // the engine; e.g. TRUE gives true.
            if (string.IsNullOrEmpty(script))
                return true;
            if (script.ToLower().Equals("true"))
                return true;
            if (script.ToLower().Equals("false"))
                return false;
            return ScriptEngine.RunScriptByBool(script);
        }

        public bool RunScriptByBool(Expression expr)
        {
            return RunScriptByBool(expr.Value);
        }

        public string RunScriptByString(string script)
        {
            // An empty script gives null without running the engine.
            if (string.IsNullOrEmpty(script))
                return null;
            return ScriptEngine.RunScript<string>(script);
        }

        public string RunScriptByString(Expression expr)
        {
            return RunScriptByString(expr.Value);
        }

        public int RunScriptByInt(string script)
        {
            // An empty script gives 0. A double is rounded to the nearest integer with ties to
            // even, e.g. 2.5 gives 2 and 2.6 gives 3; any other result must be a boxed int, or the
            // cast throws.
            if (string.IsNullOrEmpty(script))
                return 0;
            var val = ScriptEngine.RunScript<object>(script);
            if (val is int)
                return (int)val;
            if (val is double)
                return System.Convert.ToInt32(val);
            return (int)val;
        }

        public int RunScriptByInt(Expression expr)
        {
            return RunScriptByInt(expr.Value);
        }

        public T RunScript<T>(Expression expr)
        {
            return RunScript<T>(expr.Value);
        }

        protected virtual int DoGetOutputMustSelectCount()
        {
            // The default of 1 means a single output; per the property's note, 0 means all outputs
            // run concurrently.
            return 1;
        }


        /// <summary>
        /// 输出端必选的数量，目前只有2中情况0或1
        /// 0表示全选即并发，1表示只有一个
        /// 根节点根据MType判断
        /// </summary>
        public int OutputMustSelectCount
        {
            get { return DoGetOutputMustSelectCount(); }
        }

        protected virtual void DoGetListeners(List<IListener> listeners)
        {
            // The default listener source is the really node, not the node copy.
            listeners.AddRange(ReallyNode.Listeners);
        }

        public List<IListener> Listeners
        {
            get
            {
                // Cached on first access, so listeners added to the node later are not seen by
                // this instance.
                if (_listeners == null)
                {
                    _listeners = new List<IListener>();
                    DoGetListeners(_listeners);
                }
                return _listeners;
            }
        }
    }
}
