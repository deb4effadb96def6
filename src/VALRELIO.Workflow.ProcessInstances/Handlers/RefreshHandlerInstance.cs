using System;
using System.Collections.Generic;

using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Actions;

using VALRELIO.Workflow.Process.Handlers;

using handlers = VALRELIO.Workflow.Process.Handlers;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class RefreshHandlerInstance : HandlerInstance
    {
        public RefreshHandlerInstance()
        {
            _actions.Add("refresh");
        }

        #region DoQuery

        protected override void DoQuerying()
        {

        }

        /// <summary>
        /// The action's NodeInstance is set before the executor is created, so the rule handler
        /// works on `ni`. Only user and start rule handlers refresh; others do nothing.
        /// </summary>
        private void DoRefreshTask(NodeInstance ni, Task task, RuleHandler handler)
        {
            NodeInstanceAction.NodeInstance = ni;
            RuleHandlerInstance rhi = (RuleHandlerInstance)ProcessInstance.CreateHandlerExecutor(handler);
            rhi.ListenerExecutor = ListenerExecutor;
            if (rhi is BaseUserRuleHandlerInstance)
                ((BaseUserRuleHandlerInstance)rhi).Refresh(handler, task);
            else if (rhi is StartRuleHandlerInstance)
                ((StartRuleHandlerInstance)rhi).Refresh(handler, task);
            // Runs on this handler's own Task, not on the `task` argument, after every refresh.
            Task.AppChangeToChildren();
        }

        /// <summary>
        /// Every Normal child task must have a matching child process instance, or the Signal call
        /// throws. Recursion then refreshes that whole child process.
        /// </summary>
        private void DoRefreshSubProcessInstance(ProcessInstance pi, Task task)
        {
            for (int i = 0; i < task.Children.Count; i++)
            {
                Task ct = task.Children[i];
                if (ct.Kind == TaskKind.Normal)
                {
                    ProcessInstance ci = pi.TryGetChildByID(ct.ID);
                    ci.Signal("refresh");
                    DoRefreshProcessInstance(ci);
                }
            }
        }

        /// <summary>
        /// The process task is refreshed first with the start rule, then each node. A node without
        /// ITaskRuleSupport skips its own refresh, but its sub-processes are still walked.
        /// </summary>
        private void DoRefreshProcessInstance(ProcessInstance pi)
        {
            DoRefreshTask(pi, pi.Task, pi.Process.StartRuleHandler);
            List<NodeInstance> nis = pi.NodeInstanceList;
            for (int i = 0; i < nis.Count; i++)
            {
                NodeInstance ni = nis[i];
                if (ni is ITaskSupport)
                {
                    Task task = ((ITaskSupport)ni).Task;
                    if (ni.Node is ITaskRuleSupport)
                        DoRefreshTask(ni, task, ((ITaskRuleSupport)ni.Node).GetTaskRuleHandler());
                    DoRefreshSubProcessInstance(pi, task);
                }
            }
        }
        #endregion DoQuery

        #region DoDoing

        /// <summary>
        /// Valid only when the listener's action is a NodeInstanceAction.
        /// </summary>
        private NodeInstanceAction NodeInstanceAction
        {
            get { return (NodeInstanceAction)ListenerExecutor.Action; }
        }

        protected override void DoDoing()
        {
            DoRefreshProcessInstance(this.ProcessInstance);
        }

        #endregion DoDoing
    }
}
