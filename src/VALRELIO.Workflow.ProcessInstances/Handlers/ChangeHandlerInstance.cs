using System;

using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process.Handlers;

using handlers = VALRELIO.Workflow.Process.Handlers;
using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    /// <summary>
    /// 改变任务执行者处理句柄
    /// </summary>
    public class ChangeHandlerInstance : HandlerInstance
    {
        /// <summary>
        /// Registers "changeQuery" in _actions, in addition to anything the base constructor adds.
        /// </summary>
        public ChangeHandlerInstance()
        {
            _actions.Add("changeQuery");
        }

        private void DoGetExecutorRange(TaskControlItem item, RuleHandler handler)
        {
            // The cast throws if the created executor is not a RuleHandlerInstance.
            RuleHandlerInstance ri = (RuleHandlerInstance)ProcessInstance.CreateHandlerExecutor(handler);
            // The executor gets this handler's listener before it fills the range.
            ri.ListenerExecutor = ListenerExecutor;
            // Only base-user rule executors write a range into the item; any other executor leaves
            // it unchanged.
            if (ri is BaseUserRuleHandlerInstance)
                ((BaseUserRuleHandlerInstance)ri).ExecutorRangeToTaskControlItem(handler, item);
        }

        protected override void DoQuerying()
        {
            TaskControlItem nti = this.NodeTaskControlItem;
            // Nodes without task rule support get no executor range.
            if (this.NodeInstance.Node is ITaskRuleSupport)
                DoGetExecutorRange(nti, ((ITaskRuleSupport)this.NodeInstance.Node).GetTaskRuleHandler());
        }

        /// <summary>
        /// 需要用到服务器端的组织机构运算引擎，所以表达式在后台处理
        /// </summary>
        protected override void DoDoing()
        {
        }
    }
}
