/*
 * Creates reminder tasks from a tips rule in the doing phase, while querying does nothing. When
 * the handler runs inside a unit and the current task already has an executor, the rule is applied
 * to that task directly. Otherwise a freely allocated user work notice item is built. If it names
 * any executors, a new task linked to the current task is created, and it is marked temporary
 * unless the rule's CreateTask is set.
 */
using System;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class TipsRuleHandlerInstance : BaseUserRuleHandlerInstance
    {
        #region Others
        private TaskControlItem CreateTaskControlItem(TipsRule rule)
        {
            //任务通知返回task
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
        /// <summary>
        /// Calls DoApplyToChildren for each direct child only, so grandchildren are not visited
        /// here.
        /// </summary>
        protected override void ApplyToChildren(Task task)
        {
            int i;

            for (i = 0; i < task.Children.Count; i++)
            {
                Task child = task.Children[i];
                this.DoApplyToChildren(task, child);
            }
        }

        public TipsRuleHandler TipsRuleHandler
        {
            get { return (TipsRuleHandler)this.RuleHandler; }
        }
        #endregion

        protected override void DoDoingByRule(Rule rule)
        {
            TipsRule tipsRule = (TipsRule)rule;

            // No reminder is produced when both the executor expression and the executor-range
            // expression are empty.
            if (string.IsNullOrEmpty(tipsRule.ExecutorExpression) && string.IsNullOrEmpty(tipsRule.ExecutorRangeExpression))
                return;

            if (this.TipsRuleHandler.InUnit && this.Task.HaveExecutor)
            {
                this.RuleToTask(tipsRule, this.Task);
                return;
            }

            TaskControlItem item = this.CreateTaskControlItem(tipsRule);

            // An item whose executor list is empty after RuleToTaskControlItem produces no task.
            if (item.Executors.Count == 0)
                return;

            Task task = new Task(true);
            task.Parent = Task; //必须先设置，要不属性会没法继承
            task.Parent = null;
            task.SetParentOnly(this.Task); //如果上级接受了任务，同时要收集
            // Temp is the inverse of CreateTask, so CreateTask false yields a temporary task.
            task.Temp = !tipsRule.CreateTask;

            TaskRunTimeEngine.TaskControlItemToTask(item, task, false);
            this.RuleToTask(tipsRule, task);
        }
    }
}
