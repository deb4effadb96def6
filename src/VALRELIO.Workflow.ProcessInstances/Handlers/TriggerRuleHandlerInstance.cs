/*
 * Handles a trigger rule on top of BaseUserRule2HandlerInstance, with both phases starting from
 * DoGetMatchRule. Querying builds a TaskControlItem chained after the current TaskControl, but
 * only when the rule has an executor or executor range expression. Doing creates a child Task of
 * the context task from TaskControl.NextItems[0] and copies the rule onto it. With no matching
 * rule, or with a locked rule, doing first calls Waited on the context task. With no rule it also
 * skips the rule copy. RuleToTask adds approval content, a default remark and a default result
 * before the base copy.
 */
using System;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Common.Context;
using VALRELIO.Workflow.Process;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class TriggerRuleHandlerInstance : BaseUserRule2HandlerInstance
    {
        public TriggerRuleHandlerInstance()
            : base()
        {
        }

        private TaskControlItem CreateTaskControlItem(TriggerRule rule)
        {
            // The item takes the current task's name and the process task's type, carries no unit
            // code, and is linked after TaskControl before the rule's settings are applied.
            TaskControlItem item = DoCreateNodeTaskControlItem();
            item.Name = Task.Name;
            item.UnitCode = null;
            item.SetPrevItem(TaskControl);
            item.Type = ProcessInstance.Task.Type;

            this.RuleToTaskControlItem(rule, item);
            return item;
        }

        protected override void DoQueryingByRule(Rule rule)
        {
            TriggerRule triggerRule = (TriggerRule)rule;

            // A rule with neither an executor expression nor an executor range expression produces
            // no item.
            if (string.IsNullOrEmpty(triggerRule.ExecutorExpression) && string.IsNullOrEmpty(triggerRule.ExecutorRangeExpression)) {
                return;
            }

            CreateTaskControlItem(triggerRule);
        }

        protected override void DoDoingByRule(Rule rule)
        {
            DoDoingByTaskControl((TriggerRule)rule);
        }

        protected override void DoQuerying()
        {
            Rule rule = DoGetMatchRule();
            if (rule == null)
            {
                return;
            }

            DoQueryingByRule(rule);
        }


        protected override void RuleToTask(BaseUserRule rule, Task task)
        {
            TriggerRule triggerRule = (TriggerRule)rule;
            string approvalResult = "";
            string approvalRemark = "";
            // ApprovalToStr returns the HTML content and supplies the remark and result through
            // out parameters, which replace the empty initial values.
            string htmlContent = ApprovalRuleHandlerInstance.ApprovalToStr(triggerRule.Approval,out approvalRemark,out approvalResult);
            task.URLTemplateContent = htmlContent;

            task.DefaultRemark = approvalRemark;
            task.DefaultResult = approvalResult;

            base.RuleToTask(rule, task);
        }

        private void DoDoingByTaskControl(TriggerRule rule)
        {
            Task task = base.Context.GetT<Task>("task", false);
            // With no rule, or with a locked rule, the context task is put into a waiting state
            // before the next task is built.
            if (rule == null)
            {
                task.Waited(null, null);
            }
            else if (rule.Lock)// 为TRUE则锁定
            {
                task.Waited(null, null);
            }

            // Assumes TaskControl has at least one next item, because the first one is used
            // whether or not a rule matched.
            TaskControlItem item = TaskControl.NextItems[0];

            Task nextTask = new Task(true);
            nextTask.Parent = task;
            // The item's Type is overwritten with the context task's type before the item is
            // copied onto the new child task.
            item.Type = task.Type;
            TaskRunTimeEngine.TaskControlItemToTask(item, nextTask,false);

            if (rule == null)
            {
                return;
            }
            this.RuleToTask(rule, nextTask);
        }

        protected override void DoDoing()
        {
            Rule rule = DoGetMatchRule();
            if (rule == null)
            {
                // With no matching rule, the next task is still created, but without any rule
                // settings.
                DoDoingByTaskControl(null);
            }
            else
            {
                DoDoingByRule(rule);
            }         
        }
    }
}
