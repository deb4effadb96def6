/*
 * Runs a list of listeners for one action. For each Listener, it creates one handler executor per
 * handler through the subclass, wires in the handler and itself, and runs the handlers in list
 * order.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Common.Context;

namespace VALRELIO.Workflow.Common.Actions
{
    public abstract class ListenerExecutor : IListenerExecutor
    {
        public IAction Action { get; set; }

        public IContext Context
        {
            get { return Action.Context; }
        }

        public void Execute(List<IListener> listeners)
        {
            // Listeners run in list order; an exception stops the remaining ones.
            for (int i = 0; i < listeners.Count; i++)
                DoExecute(listeners[i]);
        }

        protected virtual void DoExecute(IListener listener)
        {
            Listener item = listener as Listener;
            // Listeners that are not Listener instances are skipped silently.
            if (item == null)
                return;
            for (int i = 0; i < item.Handlers.Count; i++)
            {
                // A separate executor is created for every handler, even when the same handler
                // appears twice.
                IHandlerExecutor executor = DoCreateHandlerExecutor(item.Handlers[i]);
                executor.Handler = item.Handlers[i];
                executor.ListenerExecutor = this;
                executor.Execute();
            }
        }

        protected abstract IHandlerExecutor DoCreateHandlerExecutor(IHandler handler);
    }
}
