/*
 * Task unit instance that does not complete by itself and records the current executor as creator
 * at init and as executor on auto-complete. A task with no output flows is marked as an end task.
 * It adds listeners from every enclosing container after the base listeners. When it outputs with
 * no explicit targets, it follows its flows and also outputs back to its own node.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.Process.Tasks;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.TaskEngines;


namespace VALRELIO.Workflow.ProcessInstances.Tasks
{
    public class FreeTaskInstance : TaskUnitInstance
    {
        private void DoGetContainerListeners(List<IListener> listeners)
        {
            // Starts at the container of ReallyNode; a node that is its own container has nothing
            // above it.
            VALRELIO.Workflow.Process.Node container = this.ReallyNode.Container;
            if (container == this.ReallyNode)
                container = null;

            while (container != null)
            {
                for (int i = 0; i < container.Listeners.Count; i++)
                {
                    var listener = container.Listeners[i];
                    // Internal listeners are skipped; of the rest, only UnitAction ones are added,
                    // from the nearest container outward.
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

            // A free task with no output flows is marked as an end task.
            if (this.FreeTask.OutputFlows.Count == 0)
            {
                this.Task.Type = VALRELIO.Workflow.Tasks.TaskType.End;
            }
        }

        protected override void DoAutoComplete(NodeInstanceAction action)
        {
            this.Task.SetExecutor(TaskContextManager.Executor());
            base.DoAutoComplete(action);
        }

        protected override void DoOutputByFlows(List<Process.Node> to = null, bool goon = true)
        {
            // With no explicit targets and at least one output flow, the normal flow routing runs
            // and then a second output goes to this task's own node; explicit targets or no flows
            // use only the base routing.
            if (to == null && this.FreeTask.OutputFlows.Count > 0)
            {
                base.DoOutputByFlows(to, goon);
     
                List<Process.Node> tos = new List<Node>();
                tos.Add(this.ReallyNode);
                DoOutputByTo(tos);

                return;
            }

            base.DoOutputByFlows(to, goon);
        }

        protected override void DoComplete(NodeInstanceAction action)
        {
            base.DoComplete(action);
        }

        public FreeTaskInstance()
        {
            // Sets the inherited _autoComplete flag to false, as UserTaskInstance does.
            _autoComplete = false;
        }

        public VALRELIO.Workflow.Process.Tasks.FreeTask FreeTask
        {
            get
            {
                return (FreeTask)Unit;
            }
        }

    }
}
