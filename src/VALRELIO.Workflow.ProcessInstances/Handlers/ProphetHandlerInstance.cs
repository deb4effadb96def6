/*
 * Answers "advanceQuery" for node instances that implement ITaskSupport. It builds an empty
 * TaskControlItem and lets the node's task rule handler fill it. The result is stored in the
 * context under "return". The rule handler is obtained from the node through
 * ITaskRuleSupport.GetTaskRuleHandler and turned into an executor by the process instance. That
 * executor is given this handler's ListenerExecutor. It fills the item through ProphetQuery only
 * when it is a BaseUserRuleHandlerInstance. The doing phase does nothing.
 */
using System;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.Process.Things;
using VALRELIO.Workflow.Process.Rules;

using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Common.Context;

using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Handlers;

using VALRELIO.Workflow.ProcessInstances.Actions;


namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    /// <summary>
    /// 此类，区分 基工作单元和任务工作单元
    /// </summary>
    public class ProphetHandlerInstance : HandlerInstance
    {
        public ProphetHandlerInstance()
            : base()
        {
            _actions.Add("advanceQuery");
        }

        protected override void DoQuerying()
        {
            NodeInstance ni = this.NodeInstance;
            if (ni is ITaskSupport)
            {
                TaskControlItem item = DoPropUnit(ni);
                // The item is stored even when the rule handler is not a
                // BaseUserRuleHandlerInstance, so a task-supporting node always gets a non-null
                // item under "return".
                base.Context.Set("return", item);
            }
        }

        #region UnitPropHandler
        private TaskControlItem DoPropUnit(NodeInstance ni)
        {
            TaskControlItem item = new TaskControlItem();
            // The node must implement ITaskRuleSupport, otherwise this cast throws
            // InvalidCastException.
            DoPropUnit2(ni, ((ITaskRuleSupport)ni.Node).GetTaskRuleHandler(), item);
            return item;
        }

        private void DoPropUnit2(NodeInstance ni, RuleHandler handler, TaskControlItem item)
        {
            RuleHandlerInstance ruleHandlerInstance = (RuleHandlerInstance)this.ProcessInstance.CreateHandlerExecutor(handler);
            // The rule handler shares this handler's ListenerExecutor, so it sees the same
            // listener action.
            ruleHandlerInstance.ListenerExecutor = this.ListenerExecutor;
            if (ruleHandlerInstance is BaseUserRuleHandlerInstance)
            {
                ((BaseUserRuleHandlerInstance)ruleHandlerInstance).ProphetQuery(handler, item);
            }
        }
        #endregion

        #region TaskUnitActivateHandlerInstance

        private NodeInstanceAction NodeInstanceAction
        {
            get
            {
                return (NodeInstanceAction)this.ListenerExecutor.Action;
            }
        }


        #endregion


        protected override void DoDoing()
        {
        }
    }
}
