/*
 * Base for the start, init, complete and signal steps of a node instance. All its state lives in
 * the action Context under fixed keys, which the NodeInstance setter fills in together. The real
 * work is done by two delegates that the owning NodeInstance supplies. Before running, the action
 * copies missing values from the parent context. DoExecute then hands control to ExecuteRecover,
 * and afterwards the action raises a signal named after itself and calls AfterRecover.
 */
namespace VALRELIO.Workflow.ProcessInstances.Actions
{
    using System.Collections.Generic;
    using VALRELIO.Workflow.Common.Actions;
    using VALRELIO.Workflow.Process;
    using VALRELIO.Workflow.Tasks;

    /// <summary>
    /// NodeInstance行为
    /// 定义NodeInstance中的动作：开始、完成等
    /// </summary>
    public abstract class NodeInstanceAction : ActionImpl
    {
        /// <summary>
        /// Called by DoExecute, so it must be set before execution, as NodeInstance does for start,
        /// init and complete; SignalNodeInstanceAction overrides DoExecute and does not need it.
        /// </summary>
        private ExecuteRecover _executeRecover;

        /// <summary>
        /// Optional; it runs only after the post-execute signal and is skipped when null.
        /// </summary>
        private ExecuteRecover _afterRecover;

        /// <summary>
        /// 取日志名称
        /// </summary>
        protected override string DoGetLogName()
        {
            // Logs under the resolved node's name, otherwise under the base name.
            if (Node == null) return base.DoGetLogName(); 
            return Node.Name;
        }

        protected override void DoBeforeExecute()
        {
            base.DoBeforeExecute();
            // 如果是NodeInstanceListenerExecutor，应该是listener调用的action，跳过参数拷贝
            if (Context.Parent.Owner is NodeInstanceAction) return;

            // Copies only keys this context lacks, so values set on this action win over the
            // parent's; e.g. parent {a:1, token:X} copied onto {token:Y} adds only a.
            foreach (var pair in Context.Parent.Data)
            {
                if (Context.Data.ContainsKey(pair.Key)) continue;
                Context.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// 执行NodeInstance操作
        /// </summary>
        protected override void DoExecute()
        {
            _executeRecover(this);
        }

        protected override void DoGetListeners(List<IListener> listeners)
        {
            // Uses the node instance's cached listener list, which is built from its really node
            // on first access.
            listeners.AddRange(NodeInstance.Listeners);
        }

        protected override void DoAfterExecute()
        {
            base.DoAfterExecute();

            // When the context flag querying is true, both the lifecycle signal and AfterRecover
            // are skipped.
            if (Context.GetBool("querying", false, true))
                return;
            // Signals the action name, such as start or complete, without parent propagation or
            // listeners, so catcher nodes are started before AfterRecover runs.
            NodeInstance.ReallySignal(Context, Name, null, false, false);

            if (_afterRecover != null)
            {
                _afterRecover(this);
            }
        }

        /// <summary>
        /// 要执行的NodeInstance
        /// </summary>
        public NodeInstance NodeInstance
        {
            get { return Context.TryGetT<NodeInstance>("nodeInstance", true); }
            // Sets nodeInstance, processInstance, node and process together. A ProcessInstance is
            // its own process instance and uses its own Process; any other instance takes these
            // from its owner and its node.
            set
            {
                if (value is ProcessInstance)
                {
                    Context.Set("nodeInstance", value);
                    Context.Set("processInstance", value);
                    Context.Set("node", value.Node);
                    Context.Set("process", value.Process);
                }
                else
                {
                    Context.Set("nodeInstance", value);
                    Context.Set("processInstance", value.ProcessInstance);
                    Context.Set("node", value.Node);
                    Context.Set("process", value.Node.Process);
                }

                // Task-backed instances also expose their task under nodeTask.
                if (value is ITaskSupport)
                    Context.Set("nodeTask", ((ITaskSupport)value).Task);
            }
        }

        public Node Node
        {
            get
            {
                // Prefers the node stored in the context and falls back to the node instance's
                // node.
                Node node = Context.TryGetT<Node>("node", true);
                if (node == null)
                {
                    return this.NodeInstance.Node;
                }
                else
                {
                    return node;
                }
            }
        }

        public ProcessInstance ProcessInstance
        {
            get
            {
                return Context.GetT<ProcessInstance>("processInstance", true);
            }
        }

        public Process Process
        {
            get
            {
                // Same fallback order as Node: the stored process first, else
                // ProcessInstance.Process.
                Process node = Context.TryGetT<Process>("process", true);
                if (node == null)
                {
                    return this.ProcessInstance.Process;
                }
                else
                {
                    return node;
                }
            }
        }

        public TaskToken Token
        {
            get { return Context.TryGetT<TaskToken>("token", true); }
            set { Context.Set("token", value); }
        }

        public List<Node> ToNodes
        {
            get { return Context.TryGetT<List<Node>>("toNodes", false); }
            set { Context.Set("toNodes", value); }
        }

        public List<NodeInstance> ToNodeInstances
        {
            get { return Context.TryGetT<List<NodeInstance>>("toNIs", false); }
            set { Context.Set("toNIs", value); }
        }

        public List<Node> OutNodes
        {
            get { return Context.TryGetT<List<Node>>("outNodes", false); }
            set { Context.Set("outNodes", value); }
        }

        public ExecuteRecover ExecuteRecover
        {
            set { _executeRecover = value; }
            get { return _executeRecover; }
        }

        public ExecuteRecover AfterRecover
        {
            set { _afterRecover = value; }
            get { return _afterRecover; }
        }
    }
}
