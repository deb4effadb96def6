/*
 * Creates a standalone notice task for a notice rule in the doing phase, while querying does
 * nothing. The handler does not require a matched rule and exposes no actions. It builds a freely
 * allocated user work notice item, converts it into a fresh task linked to the current task only
 * as parent, and then applies the rule's settings to that task.
 */
using System;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class NoticeRuleHandlerInstance : BaseUserRuleHandlerInstance
    {
        public NoticeRuleHandlerInstance()
        {
            // Turns off _ruleMust and empties the inherited action list, so this handler registers
            // no action names.
            this._ruleMust = false;
            this._actions.Clear();
        }

        private TaskControlItem CreateTaskControlItem(NoticeRule rule)
        {
            //通知返回task
            TaskControlItem item = this.DoCreateNodeTaskControlItem();
            item.Type = TaskType.User;
            item.Kind = TaskKind.Work;
            item.MessageKind = MessageKind.Notice;
            item.AllocIndependent = true;//自由分配任务  
            this.RuleToTaskControlItem(rule, item);
            return item;
        }

        protected override void DoQueryingByRule(Rule rule)
        {
        }

        private void DoDoingByTaskControl(NoticeRule rule)
        {
            // No task is created when both the executor expression and the executor-range
            // expression are empty.
            if (string.IsNullOrEmpty(rule.ExecutorExpression) && string.IsNullOrEmpty(rule.ExecutorRangeExpression))
                return;

            TaskControlItem item = this.CreateTaskControlItem(rule);

            
            Task task = new Task(true);
            task.Parent = Task; //必须先设置，要不属性会没法继承
            task.Parent = null;

            task.SetParentOnly(this.Task); //如果上级接受了任务，同时要收集

            
            // Conversion happens first, so RuleToTask works on a task that already carries the
            // item's settings.
            TaskRunTimeEngine.TaskControlItemToTask(item, task, false);

            this.RuleToTask(rule, task);
        }

        protected override void DoDoingByRule(Rule rule)
        {
            NoticeRule noticeRule = (NoticeRule)rule;

            this.DoDoingByTaskControl(noticeRule);
        }
    }
}
