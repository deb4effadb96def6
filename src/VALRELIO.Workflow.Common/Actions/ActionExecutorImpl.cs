/*
 * Runs an action with its own context as the thread's current context. The action's context is
 * linked to the previous current context, so lookups fall through to enclosing actions, and the
 * previous one is restored afterwards. Subclasses supply the listener executor that runs the
 * listeners the action selects.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Common.Context;

namespace VALRELIO.Workflow.Common.Actions
{
    public abstract class ActionExecutorImpl
    {
        /// <summary>
        /// Called once per RunListeners; each run gets a new executor bound to that action.
        /// </summary>
        protected abstract IListenerExecutor DoCreateListenerExecutor();

        /// <summary>
        /// Runs the action synchronously with its context as the current one, chained to the previous current context.
        /// </summary>
        public void Execute(ActionImpl action)
        {
            ManagedWorkflowContext root = WorkflowContextManager.Root;
            IContext previous = root.CurrentContext;
            // Nested Execute calls build a chain, so a recursive read in an inner action reaches
            // the outer action's entries and then the root.
            action.WorkflowContext.Parent = previous;
            root.CurrentContext = action.Context;
            try
            {
                action.Run(this);
            }
            finally
            {
                // Restored even if Run throws, so later code does not keep reading a finished
                // action's context.
                root.CurrentContext = previous;
            }
        }

        internal void RunListeners(IAction action, List<IListener> listeners)
        {
            IListenerExecutor executor = DoCreateListenerExecutor();
            executor.Action = action;
            executor.Execute(listeners);
        }
    }
}
