/*
 * Shared base for rules that assign people to tasks. Executors are computed from the rule's
 * executor expression and, when it differs, its range expression, then selected according to
 * ExecutorCount. Rule scripts fill topics, content, priority and tips. The UI URL and template
 * fall back through the node's container chain. RuleToTask applies all of this to a task. The
 * public Refresh, ProphetQuery and ExecutorRangeToTaskControlItem methods assign _handler, fetch
 * the matching rule and run one step.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Common.Actions;
using Task = VALRELIO.Workflow.Tasks.Task;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Process.Common;


namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public abstract class BaseUserRuleHandlerInstance : RuleHandlerInstance
    {

        /// <summary>
        /// Returns how many executors the main expression added. If the expression yields null, it
        /// returns the count the item already had.
        /// </summary>
        private int DoExecutorTaskControlItem(BaseUserRule userRule, TaskControlItem item)
        {
            int count = item.Executors.Count;
            List<TaskExecutor> executors = DoCalcExprInExecutors(userRule.ExecutorExpression);
            if (executors != null)
            {
                item.Executors.AddRange(executors);
                count = executors.Count;
            }
            return count;
        }

        private int DoExecutorRangeToTaskControlItem2(BaseUserRule userRule, TaskControlItem item)
        {
            List<TaskExecutor> executors = DoCalcExprInExecutors(userRule.ExecutorRangeExpression);
            if (executors != null) item.MergeExecutors(executors);
            return item.Executors.Count;
        }

        /// <summary>
        /// The range is only evaluated when its expression differs from the main expression,
        /// because equal expressions would add the same executors again.
        /// </summary>
        private int DoExecutorRangeToTaskControlItem(BaseUserRule userRule, TaskControlItem item)
        {
            if (userRule.ExecutorExpression.Equals(userRule.ExecutorRangeExpression)) ;
            else
            {
                DoExecutorRangeToTaskControlItem2(userRule,item);
            }
            return item.Executors.Count;
        }

        /// <summary>
        /// Fills executors only when the item has none. The returned count covers only the main
        /// expression's executors, so range executors come after that position.
        /// </summary>
        private int DoExecutorToTaskControlItem2(BaseUserRule userRule, TaskControlItem item)
        {
            int count = item.Executors.Count;
            if (item.Executors.Count == 0)
            {
                count = DoExecutorTaskControlItem(userRule, item);
                DoExecutorRangeToTaskControlItem(userRule, item);
            }
            return count;
        }

        /// <summary>
        /// ExecutorCount -1 delegates to SelectedExecutors. With -2, the first two entries are
        /// selected if the main expression gave fewer than two. A positive N selects the first N
        /// entries. Zero and other negatives select the first count entries. For example, if the
        /// main expression gives 3 and the range adds 2, then 0 selects 3 and 2 selects 2.
        /// </summary>
        protected void ExecutorToTaskControlItem(BaseUserRule userRule, TaskControlItem item)
        {
            int count = DoExecutorToTaskControlItem2(userRule, item);
            item.ExecutorCount = userRule.ExecutorCount;
            if (item.ExecutorCount == -1) item.SelectedExecutors();
            else if (item.ExecutorCount == -2)
            { 
                if (count < 2)
                { 
                    for (int i = 0; i < item.Executors.Count; i++) 
                    { 
                        if (i>1) { break; } item.Executors[i].Selected = true; 
                    } 
                } 
            }
            else if (item.ExecutorCount > 0)
            {
                for (int i = 0; i < item.Executors.Count; i++)
                {
                    if (i >= item.ExecutorCount) return ;
                    item.Executors[i].Selected = true;
                }
            }
            else 
            {
                for (int i = 0; i < count; i++) item.Executors[i].Selected = true;
            }
        }
        /// <summary>
        /// Removes unselected executors, walking backwards so removals do not shift unvisited
        /// entries.
        /// </summary>
        private void ExecutorToTaskControlItem2(BaseUserRule userRule, TaskControlItem item)
        {
            ExecutorToTaskControlItem(userRule, item);
            for (int i = item.Executors.Count - 1; i >= 0;i-- )
            {
                if (item.Executors[i].Selected) continue;
                item.Executors.Remove(item.Executors[i]);
            }
        }
        protected virtual string DoGetDefaultTaskTopics()
        {
            return string.Format("{0}: {1}", NodeInstance.Node.Name, ProcessInstance.Task.Topics);
        }
        protected virtual string DoGetDefaultTips(BaseUserRule rule)
        {
            return RunScriptByString(rule.Tips);
        }
        /// <summary>
        /// Priority is only scripted when the item's priority is still 0. ExecutorCount is assigned
        /// here before selection reads it.
        /// </summary>
        protected virtual void RuleToTaskControlItem(BaseUserRule rule, TaskControlItem item)
        {
            item.Topics = RunScriptByString(rule.Topics);
            if (string.IsNullOrEmpty(item.Topics)) item.Topics = DoGetDefaultTaskTopics();
            item.Content = RunScriptByString(rule.Content);
            if (item.Priority == 0) item.Priority = RunScriptByInt(rule.Priority);
            item.ExecutorCount = rule.ExecutorCount;
            item.TipsMode = DoGetDefaultTips(rule);

            ExecutorToTaskControlItem(rule, item);
        }

        /// <summary>
        /// The creator is always set. A task that already has an executor is left as is. Otherwise
        /// a fresh item is filled and, after unselected executors are dropped, applied to the task.
        /// </summary>
        private void ExecutorToTask(BaseUserRule userRule, Task task)
        {
            task.SetCreator(TaskRunTimeEngine.Executor);
            if (task.HaveExecutor) return;
            TaskControlItem item = new TaskControlItem();
            item.AllocIndependent = NodeTaskControlItem != null && NodeTaskControlItem.AllocIndependent;//多实例按处理人分配
            ExecutorToTaskControlItem2(userRule, item);
            TaskRunTimeEngine.TaskControlItemToTask(item, task, false);
        }

        /// <summary>
        /// Keeps existing urgers and ignores a null result.
        /// </summary>
        private void UrgerToTask(UserRule userRule, Task task)
        {
            if (task.Urgers.Count > 0) return;
            List<TaskExecutor> urgers = DoCalcExprInExecutors(userRule.UrgerExpression);
            if (urgers == null) return;
            task.SetUrgers(urgers);
        }
        /// <summary>
        /// A non-empty URL on the rule wins. Otherwise the code walks up the Container chain and
        /// takes the first IUISupport node with a non-empty URL. It returns "" when the chain ends
        /// or a node is its own container.
        /// </summary>
        private string DoGetUI2(BaseUserRule rule, Node node)
        {

            if (string.IsNullOrEmpty(rule.UI.URL.Value))
            {
                Node item = node;
                while(true)
                {
                    if (item == null) return "";
                    if (item is IUISupport)
                    {
                        UI ui = ((IUISupport)item).GetUI();
                        if (string.IsNullOrEmpty(ui.URL.Value)) { }
                        else return ui.URL.Value;
                    }
                    if (item == item.Container) return "";
                    item = item.Container;
                }
            }
            return (rule.UI.URL.Value);
        }

        /// <summary>
        /// The resolved URL is passed through RunScriptByUI before use.
        /// </summary>
        private string DoGetUI(BaseUserRule rule, Node node)
        {
            string url = DoGetUI2(rule, NodeInstance.Node);
            return RunScriptByUI(url);
        }


        /// <summary>
        /// Resolves the template the same way DoGetUI2 resolves the URL.
        /// </summary>
        private string DoGetUITemplate2(BaseUserRule rule, Node node)
        {
            if (string.IsNullOrEmpty(rule.UI.Template.Value))
            {
                Node item = node;
                while (true)
                {
                    if (item == null) return "";
                    if (item is IUISupport)
                    {
                        UI ui = ((IUISupport)item).GetUI();
                        if (string.IsNullOrEmpty(ui.Template.Value)) { }
                        else return ui.Template.Value;
                    }
                    if (item == item.Container) return "";
                    item = item.Container;
                }
                
            }
            return (rule.UI.Template.Value);
        }

        private string DoGetUITemplate(BaseUserRule rule, Node node)
        {
            string url = DoGetUITemplate2(rule, NodeInstance.Node);
            return RunScriptByUI(url);
        }

        protected void UIToTask(BaseUserRule rule, Task task)
        {
            string url = DoGetUI(rule,NodeInstance.Node);
            task.URL = url;
            string template = DoGetUITemplate(rule, NodeInstance.Node);
            task.URLTemplate = template;
        }
        /// <summary>
        /// Topics are rescripted when empty or still equal to the node name, and the default is
        /// used if the script yields nothing. Content is only filled when empty. Executors are
        /// assigned after UI, operates, attributes and tips, and ApplyToChildren runs last.
        /// </summary>
        protected virtual void RuleToTask(BaseUserRule rule, Task task)
        {
            if (string.IsNullOrEmpty(task.Topics)) task.Topics = RunScriptByString(rule.Topics);
            else if (task.Topics.Equals(NodeInstance.Node.Name)) task.Topics = RunScriptByString(rule.Topics);
            if (string.IsNullOrEmpty(task.Topics)) task.Topics = DoGetDefaultTaskTopics();
            if (string.IsNullOrEmpty(task.Content)) task.Content = RunScriptByString(rule.Content);
            UIToTask(rule, task);
            DoOperateToTask(rule.Operates, task);
            DoTaskAttributeToTask(rule.TaskAttributes, task);
            DoTipsToTask3(rule.Tips,task, task.CreateTime, task.CreateTime);
            ExecutorToTask(rule, task);
            ApplyToChildren(task);
        }

        

        /// <summary>
        /// Unlike RuleToTask, this overwrites topics, content and priority unconditionally.
        /// </summary>
        protected virtual void DoRefresh(BaseUserRule rule,Task task)
        {
            task.Topics = RunScript<string>(rule.Topics.GetValue(""));
            if (string.IsNullOrEmpty(task.Topics)) task.Topics = DoGetDefaultTaskTopics();
            task.Content = RunScript<string>(rule.Content.GetValue(""));
            if (string.IsNullOrEmpty(task.Content)) task.Content = RunScript<string>(rule.Content.GetValue(""));
            task.Priority = RunScript<int>(rule.Priority.Value);
            DoTaskAttributeToTask(rule.TaskAttributes, task);
        }

        /// <summary>
        /// _handler is assigned before DoGetMatchRule runs. The cast throws if the matched rule is
        /// not a BaseUserRule.
        /// </summary>
        public void Refresh(IHandler handler, Task task)
        {
            _handler = handler;
            BaseUserRule baseUserRule = (BaseUserRule)DoGetMatchRule();
            DoRefresh(baseUserRule,task);
        }

        /// <summary>
        /// Type and Kind are copied only when the node instance exposes a task.
        /// </summary>
        protected virtual void DoProphetQuery(BaseUserRule rule,TaskControlItem item)
        {
            item.UnitName = NodeInstance.Node.Name;
            item.UnitCode = NodeInstance.Node.Code;
            item.ProcessName = NodeInstance.Process.Name;
            item.ProcessCode = NodeInstance.Node.Process.Code;
            item.ProcessVersion = NodeInstance.Process.Version;
            if (NodeInstance is ITaskSupport)
            {
                Task task = ((ITaskSupport)NodeInstance).Task;
                item.Type = task.Type;
                item.Kind = task.Kind;
            };
        }
        public void ProphetQuery(IHandler handler, TaskControlItem item)
        {
            _handler = handler;
            BaseUserRule userRule = (BaseUserRule)DoGetMatchRule();
            DoProphetQuery(userRule, item);
        }

        /// <summary>
        /// Merges the range executors into the item whatever it already holds.
        /// </summary>
        public void ExecutorRangeToTaskControlItem(IHandler handler, TaskControlItem item)
        {
            _handler = handler;
            BaseUserRule userRule = (BaseUserRule)DoGetMatchRule();
            DoExecutorRangeToTaskControlItem2(userRule, item);
        }




        protected BaseUserRuleHandlerInstance()
            : base()
        {
        }

    }
}
