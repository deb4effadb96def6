using System;
using System.Collections.Generic;

using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Actions;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    /// <summary>
    /// Only "play" and "playQuery" are registered. DoQuerying does nothing.
    /// </summary>
    public class PlayHandlerInstance : HandlerInstance
    {
        public PlayHandlerInstance()
        {
            _actions.Add("play");

            _actions.Add("playQuery");
        }

        protected override void DoQuerying()
        {
        }

        /// <summary>
        /// Only Normal child tasks with the parent task's status are signalled. Each such child
        /// must have a child process instance with the same ID, otherwise the Signal call throws.
        /// </summary>
        private void DoPlaySubProcessInstance(ProcessInstance pi, Task task)
        {
            for (int i = 0; i < task.Children.Count; i++)
            {
                Task ct = task.Children[i];
                if (ct.Kind == TaskKind.Normal && ct.Status == task.Status)
                {
                    ProcessInstance ci = pi.TryGetChildByID(ct.ID);
                    ci.Signal("play");
                }
            }
        }

        /// <summary>
        /// Node tasks are matched against the process task's status. That task is finished only
        /// after the loop, so every node is compared against the unchanged status.
        /// </summary>
        private void DoPlayProcessInstance(ProcessInstance pi)
        {
            List<NodeInstance> nis = pi.NodeInstanceList;
            for (int i = 0; i < nis.Count; i++)
            {
                NodeInstance ni = nis[i];
                if (ni is ITaskSupport)
                {
                    Task task = ((ITaskSupport)ni).Task;
                    if (task.Status == pi.Task.Status)
                    {
                        ni.Signal("play");
                        DoPlaySubProcessInstance(pi, task);
                        // Set to Finish only after its sub-processes have been played.
                        task.PlaySelf(TaskStatus.Finish);
                    }
                }
            }

            pi.Task.PlaySelf(TaskStatus.Finish);//将下一流程的业务任务重置
        }

        protected override void DoDoing()
        {
            DoPlayProcessInstance(this.ProcessInstance);
        }
    }

}
