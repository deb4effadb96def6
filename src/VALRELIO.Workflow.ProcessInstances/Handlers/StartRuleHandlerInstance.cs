/*
 * Applies a process's start rule to the process instance's task. Querying initialises the task's
 * creator, entity key and data, topics, content and priority, and mirrors name, content and
 * priority onto the node item. It then applies the calendar and stores the rule as startRule in
 * the parent context. Doing repeats the initialisation and adds attributes, calendar and urger.
 * Refresh re-evaluates the same fields for a given handler and task, and a missing rule raises
 * NOT_FOUND_START_RULE.
 */
using System;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
	public class StartRuleHandlerInstance : RuleHandlerInstance
	{
        #region Others
        private void DoInitTask(StartRule rule, Task task)
        {
            task.SetCreator(this.TaskRunTimeEngine.Executor);
            
            //当前节点实体标识
            if (this.NodeInstance.Node.GetEntity().Ref.Equals(task.Key1))
            {
            }
            else if (string.IsNullOrEmpty(task.Key1))
            {
                task.Key1 = this.NodeInstance.Node.GetEntity().Ref;
                task.Data1 = this.Context.GetString("data", "", true);
            }

            // Topics are resolved in three steps: the topics context value, then the rule's topics
            // script, then the container name followed by Data1 in parentheses. For example,
            // container Leave with Data1 42 gives Leave(42).
            task.Topics = this.Context.GetString("topics", "", true);
            if (string.IsNullOrEmpty(task.Topics))
                task.Topics = this.RunScriptByString(rule.Topics);

            if (string.IsNullOrEmpty(task.Topics))
                task.Topics = string.Format("{0}({1})", this.NodeInstance.Node.Container.Name, task.Data1);

            // Content is computed only when the task has none, whereas priority is always
            // recomputed from the rule.
            if (string.IsNullOrEmpty(task.Content))
                task.Content = this.RunScriptByString(rule.Content);

            task.Priority = this.RunScriptByInt(rule.Priority);
        }        

        #endregion

        protected override void DoQueryingByRule(Rule rule)
        {
            StartRule startRule = (StartRule)rule;

            ProcessInstance instance = this.ProcessInstance;


            this.DoInitTask(startRule, instance.Task);


            TaskControlItem item = this.NodeTaskControlItem;

            item.Name = instance.Task.Topics;
            item.Content = instance.Task.Content;
            item.Priority = instance.Task.Priority;

            this.DoCalendarToTaskControlItem(startRule.Calendar, item);

            // The rule is stored one level up, in the parent context, so handlers that share that
            // context can read it under startRule.
            this.Context.Parent.Set("startRule", startRule);

        }

        private void DoInitTask2(StartRule rule, Task task)
        {
            this.DoInitTask(rule, task);
        }

        protected override void DoDoingByRule(Rule rule)
        {
            StartRule startRule = (StartRule)rule;

            ProcessInstance instance = this.ProcessInstance;
            this.DoInitTask2(startRule, instance.Task);

            this.DoTaskAttributeToTask(startRule.PIAttributes, instance.Task);
            this.DoCalendarToTask(startRule.Calendar, instance.Task);
            this.DoUrgerToTask(startRule.UrgerExpression, instance.Task);
        
        }

        protected override void DoNotMatchRule()
        {
            throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NOT_FOUND_START_RULE, new object[] { this.NodeInstance.Node.Name });
        }

        /// <summary>
        /// Swaps in the given handler before matching so that DoGetMatchRule evaluates that
        /// handler's rules. Unlike DoInitTask, topics here ignore the context value and come only
        /// from the rule script or the container fallback, and the urger is applied through
        /// DoUrgerToTask2.
        /// </summary>
        public void Refresh(VALRELIO.Workflow.Common.Actions.IHandler handler, Task task)
        {
            this._handler = handler;
            StartRule rule = (StartRule)this.DoGetMatchRule();

            task.Topics = this.RunScriptByString(rule.Topics);
            if (string.IsNullOrEmpty(task.Topics))
                task.Topics = string.Format("{0}({1})", this.NodeInstance.Node.Container.Name, task.Data1);

            if (string.IsNullOrEmpty(task.Content))
                task.Content = this.RunScriptByString(rule.Content);

            task.Priority = this.RunScriptByInt(rule.Priority);
            this.DoTaskAttributeToTask(rule.PIAttributes, task);
            this.DoCalendarToTask(rule.Calendar, task);
            this.DoUrgerToTask2(rule.UrgerExpression, task);
        }
    }
}
