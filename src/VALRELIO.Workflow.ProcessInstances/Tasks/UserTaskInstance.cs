/*
 * Task unit instance that does not complete by itself. It records the current executor from
 * TaskContextManager as creator when its task is initialised, and as executor on auto-complete.
 * After the base listeners, it adds non-internal UnitAction listeners from each enclosing
 * container, walking outward until a node is its own container.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Process.Tasks;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Tasks
{
    public class UserTaskInstance : TaskUnitInstance
    {
        public UserTaskInstance()
        {
            // Sets the inherited _autoComplete flag to false.
            _autoComplete = false;
        }

        public VALRELIO.Workflow.Process.Tasks.UserTask UserTask
        {
            get
            {
                return (UserTask)Unit;
            }
        }

        private void DoGetContainerListeners(List<IListener> listeners)
        {
            VALRELIO.Workflow.Process.Node container = this.ReallyNode.Container;
            // A node that is its own container has nothing above it, so the walk does not start.
            if (container == this.ReallyNode)
                container = null;

            while (container != null)
            {
                for (int i = 0; i < container.Listeners.Count; i++)
                {
                    var listener = container.Listeners[i];
                    if (listener.Internal)
                    {

                    }
                    else if (listener.UnitAction)
                        listeners.Add(listener);
                }

                container = container.Container;
                // A container that is its own container ends the walk.
                if (container == container.Container)
                    container = null;
            }
        }

        protected override void DoGetListeners(List<Common.Actions.IListener> listeners)
        {
            // Base listeners come first and container listeners after them.
            base.DoGetListeners(listeners);

            this.DoGetContainerListeners(listeners);
        }

        protected override void DoInitTask()
        {
            base.DoInitTask();

            this.Task.SetCreator(TaskContextManager.Executor());
        }

        protected override void DoAutoComplete(NodeInstanceAction action)
        {
            this.Task.SetExecutor(TaskContextManager.Executor());
            base.DoAutoComplete(action);
        }
    }
}
