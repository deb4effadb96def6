/*
 * Runs a list of listeners for the action it is bound to.
 */
using System.Collections.Generic;

namespace VALRELIO.Workflow.Common.Actions
{
    public interface IListenerExecutor
    {
        IAction Action { get; set; }

        void Execute(List<IListener> listeners);
    }
}
