/*
 * Runs a node instance's listeners. Non-internal Process listeners are filtered by the context's
 * doing value and by their enabled condition before the base executor runs them. The bound node
 * instance, set in NodeInstance.DoCreateListenerExecutor, evaluates these conditions and supplies
 * handler executors through its process instance.
 */
namespace VALRELIO.Workflow.ProcessInstances.Actions
{
    using VALRELIO.Workflow.Common.Actions;
    using VALRELIO.Workflow.Process;
    using Listener = VALRELIO.Workflow.Process.Listener;

    /// <summary>
    /// 监听执行器
    /// Listener行为执行
    /// </summary>
    public class NodeInstanceListenerExecutor : ListenerExecutor
    {
        private NodeInstance _ni;

        /// <summary>
        /// 智能执行
        /// </summary>
        /// <param name="action">执行的Action</param>
        /// <returns>listener是否需要执行</returns>
        public bool SmartDoing(string action)
        {
            // A missing doing reads as empty. Besides an exact match, advanceQuery accepts
            // startProcessQuery or signalQuery, and advance accepts startProcess or signal; e.g.
            // action advance with doing signal returns true, but with doing signalQuery returns
            // false.
            var doing = Context.GetString("doing", "", true);
            // 任何情况，如果设置了doing属性，以这个为准
            if (doing.Equals(action))
                return true;
            if (action.Equals("advanceQuery"))
                return doing.Equals("startProcessQuery") || doing.Equals("signalQuery");
            if (action.Equals("advance"))
                return doing.Equals("startProcess") || doing.Equals("signal");
            return false;
        }

        protected override void DoExecute(IListener listener)
        {
            if (listener is Listener)
            {
                var nodeListener = (Listener) listener;
                // Internal listeners run regardless of doing and condition.
                if (nodeListener.Internal)
                {
                    base.DoExecute(listener);
                }
                else
                {
                    if (SmartDoing(nodeListener.RealAction2))
                    {
                        if (nodeListener.Condition.Enabled)
                        {
                            // An empty condition counts as true, and the literal strings true and
                            // false skip the script engine.
                            var canExecute = _ni.RunScriptByBool(nodeListener.Condition.Value);
                            if (canExecute)
                                base.DoExecute(listener);
                            else
                                return;
                        }
                        else
                        {
                            base.DoExecute(listener);
                        }
                    }
                }
            }
            else
            {
                // Listeners of other types are not filtered.
                base.DoExecute(listener);
            }
        }

        public NodeInstance NodeInstance
        {
            get { return _ni; }
            set { _ni = value; }
        }

        protected override IHandlerExecutor DoCreateHandlerExecutor(IHandler handler)
        {
            return NodeInstance.ProcessInstance.CreateHandlerExecutor(handler);
        }

        public NodeInstanceAction NodeInstanceAction
        {
            // The cast throws InvalidCastException if the executor's action is not a
            // NodeInstanceAction.
            get { return Action == null ? null : (NodeInstanceAction) Action; }
        }
    }
}
