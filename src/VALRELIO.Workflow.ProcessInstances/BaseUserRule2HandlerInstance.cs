/*
 * Extends the base user-rule handler so that BaseUserRule2 rules also push execution mode, preempt
 * mode, calendar and finish range onto task control items and tasks. Each override casts the
 * incoming rule to BaseUserRule2, copies its extra settings, then hands over to the base
 * implementation for the shared ones. Refresh runs the base step first and then reapplies the
 * calendar.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.ProcessInstances.Handlers;

namespace VALRELIO.Workflow.ProcessInstances
{
    public abstract class BaseUserRule2HandlerInstance : BaseUserRuleHandlerInstance
    {
        #region Others
        private void TaskExecutorToTaskControlItem(Task task, TaskControlItem item)
        {
            List<TaskExecutor> executors = new List<TaskExecutor>();

            task.GetExecutors(executors, TaskStatus.Completed);

            item.Executors.AddRange(executors);
            item.SelectedExecutors();
        }
        #endregion

        protected override void RuleToTaskControlItem(BaseUserRule rule, TaskControlItem item)
        {
            // The cast assumes every rule routed here is a BaseUserRule2; any other rule type
            // throws InvalidCastException.
            BaseUserRule2 ownerRule = (BaseUserRule2)rule;

            item.ExecutionMode = ownerRule.ExecuteMode;
            item.PreemptMode = ownerRule.PreemptMode;
            this.DoCalendarToTaskControlItem(ownerRule.Calendar, item);
            base.RuleToTaskControlItem(rule, item);
        }

        protected override void RuleToTask(BaseUserRule rule, Task task)
        {
            BaseUserRule2 ownerRule = (BaseUserRule2)rule;

            // Modes already present on the task take precedence, and the rule only fills them when
            // the task has none. RuleToTaskControlItem above overwrites the item's modes
            // unconditionally.
            if (!task.HaveExecutionMode)
                task.ExecutionMode = ownerRule.ExecuteMode;

            if (!task.HavePreemptMode)
                task.PreemptMode = ownerRule.PreemptMode;

            // FinishRage is copied without such a check, so the rule's value replaces any earlier
            // one.
            task.FinishRage = ownerRule.FinishRage;
            this.DoCalendarToTask(ownerRule.Calendar, task);
            base.RuleToTask(rule, task);
        }

        protected override void DoRefresh(BaseUserRule rule, Task task)
        {
            // Base refresh runs first and the calendar is applied afterwards, so the rule's
            // calendar is the last one written to the task.
            base.DoRefresh(rule, task);
            BaseUserRule2 ownerRule = (BaseUserRule2)rule;
            this.DoCalendarToTask(ownerRule.Calendar, task);
        }
    }
}
