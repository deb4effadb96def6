/*
 * Builds carbon-copy tasks. Querying attaches a CC control item, copied from the node task,
 * whenever the rule has an executor or range expression. Doing applies the rule only to children
 * that are new and have no ParentID, and only when a CC item exists.
 */
using System;


using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Common.Actions;
using Task = VALRELIO.Workflow.Tasks.Task;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    using Tasks = VALRELIO.Workflow.Tasks;

    public class CCRuleHandlerInstance : BaseUserRuleHandlerInstance
    {
        /// <summary>
        /// Adds three action names to the inherited _actions list.
        /// </summary>
        public CCRuleHandlerInstance() : base()
        {
            _actions.Add("advance");
            _actions.Add("advanceQuery");
            _actions.Add("trans");
        }

        /// <summary>
        /// Prefixes the node control item's topics with a fixed label.
        /// </summary>
        protected override string DoGetDefaultTaskTopics()
        {
            return string.Format("抄送: {0}", this.NodeTaskControlItem.Topics);
        }

        /// <summary>
        /// Topics are cleared so RuleToTaskControlItem scripts them or falls back to the default.
        /// The CC item is forced to a plain task with CC message kind and independent allocation.
        /// </summary>
        protected override void DoQueryingByRule(Rule rule)
        {
            CCRule ccRule = (CCRule)rule;
            if (string.IsNullOrEmpty(ccRule.ExecutorExpression)
                && string.IsNullOrEmpty(ccRule.ExecutorRangeExpression)) return;
            TaskControlItem item = NodeTaskControlItem;
            item.CC = new TaskControlItem();
            
            Task.CopyAttributeTo(item.CC);
            item.CC.Topics = null;
            item.CC.ClearUnknownAttribute();
            item.CC.Type = TaskType.Task;
            item.CC.Kind = TaskKind.Task;
            item.CC.MessageKind = Tasks.MessageKind.CC;
            item.CC.AllocIndependent = true;
            RuleToTaskControlItem(ccRule, item.CC);
        }

        protected override void RuleToTask(BaseUserRule rule, Task task)
        {
            base.RuleToTask(rule, task);
        }

        /// <summary>
        /// Only fresh top-level children are configured; existing ones and those with a ParentID
        /// are skipped.
        /// </summary>
        protected override void DoDoingByRule(Rule rule)
        {
            TaskControlItem item = NodeTaskControlItem;
            if (item.CC == null) return;
            CCRule ccRule = (CCRule)rule;
            for (int i = 0; i < Task.Children.Count; i++)
            {
                Task task = Task.Children[i];
                if (!task.IsNew) continue;
                if (!string.IsNullOrEmpty(task.ParentID)) continue;
                RuleToTask(ccRule, task);
            }
        }
    }
}
