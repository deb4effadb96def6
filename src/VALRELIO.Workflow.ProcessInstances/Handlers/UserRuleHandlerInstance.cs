using System;
using System.Collections.Generic;
using System.Linq;

using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Tasks;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    /// <summary>
    /// 用户规则句柄实例
    /// </summary>
    public class UserRuleHandlerInstance : BaseUserRule2HandlerInstance
    {
        public UserRuleHandlerInstance()
        {
            _actions.Add("advance");
            _actions.Add("advanceQuery");
        }

        #region DoQuery

        /// <summary>
        /// Returns the first earlier task in this unit, matched by unit full code, or null if there
        /// is none.
        /// </summary>
        private Task GetBeforeFlowInTask()
        {
            List<Task> fts = new List<Task>();
            UnitInstance.Task.GetPrevTasksInUnit(UnitInstance.Node.FullCode, fts);
            if (fts.Count == 0)
                return null;
            return fts[0];
        }

        /// <summary>
        /// 查询前流入的任务
        /// </summary>
        private void QueryingFlowInBefore()
        {
            Task ft = GetBeforeFlowInTask();

            if (ft == null)
                return;

        }

        /// <summary>
        /// Copies the executors that the Finish-status filter returns and marks them as selected.
        /// </summary>
        private void TaskExecutorToTaskControlItem(Task task, TaskControlItem item)
        {
            List<TaskExecutor> executors = new List<TaskExecutor>();
            task.GetExecutors(executors, TaskStatus.Finish);
            item.Executors.AddRange(executors);
            item.SelectedExecutors();
        }

        /// <summary>
        /// Urgers come from the expression only when none are set yet. The controller flag is set
        /// only on controllers that are already executors; other IDs are ignored.
        /// </summary>
        protected override void RuleToTaskControlItem(BaseUserRule rule, TaskControlItem item)
        {
            base.RuleToTaskControlItem(rule, item);

            UserRule ur = (UserRule)rule;
            if (item.Urgers.Count == 0)
            {
                List<TaskExecutor> executors = DoCalcExprInExecutors(ur.UrgerExpression);
                if (executors != null)
                    item.Urgers.AddRange(executors);
            }
            List<TaskExecutor> cs = DoCalcExprInExecutors(ur.ControllerExpression);
            if (cs != null)
            {
                for (int i = 0; i < cs.Count; i++)
                {
                    TaskExecutor exe = item.TryGetExecutor(cs[i].ID);
                    if (exe == null)
                        continue;
                    exe.Controller = true;
                }
            }
        }

        private void DoQueryBeforeFlowIn(UserRule rule, TaskControlItem item)
        {
            if (rule.ExecutorByLastTime)
            {//任务执行者使用最后执行任务的执行者
                Task ft = GetBeforeFlowInTask();
                if (ft == null)
                    return;
                TaskExecutorToTaskControlItem(ft, item);
            }
        }

        /// <summary>
        /// Walks up through the prophet tasks of each parent until one holds an item for this unit,
        /// or until the root is reached.
        /// </summary>
        private void DoQueryProphet(Task task, TaskControlItem item)
        {
            Task tp = task.GetProphetTask();
            if (tp == null)
                return;
            TaskControlItem tci = tp.TryGetInProphets(item.UnitFCode);
            if (tci == null)
            {
                if (tp.Parent == null)
                    return;
                DoQueryProphet(tp.Parent, item);
            }
            else
            {
                item.Executors.AddRange(tci.Executors);
                item.SelectedExecutors();
            }
        }

        /// <summary>
        /// 处理人查询-由规则控制
        /// </summary>
        /// <param name="rule"></param>
        protected override void DoQueryingByRule(Rule rule)
        {
            // Executor sources in order: existing executors, then the last executors in this unit
            // (if ExecutorByLastTime), then predefined prophets, then the rule itself.
            UserRule ur = (UserRule)rule;
            TaskControlItem item = this.NodeTaskControlItem;
            if (item.Executors.Count == 0)
                DoQueryBeforeFlowIn(ur, item);
            if (item.Executors.Count == 0)
                DoQueryProphet(this.Task, item);
            RuleToTaskControlItem(ur, item);
        }

        #endregion DoQuery

        #region DoDoing

        /// <summary>
        /// Assigns the executors of "from" that pass the Finish-status filter to "to", through a
        /// temporary control item.
        /// </summary>
        private void TaskExecutorToTask(Task from, Task to)
        {
            List<TaskExecutor> executors = new List<TaskExecutor>();
            from.GetExecutors(executors, TaskStatus.Finish);

            TaskControlItem item = new TaskControlItem();
            TaskExecutorToTaskControlItem(from, item);

            TaskRunTimeEngine.TaskControlItemToTask(item, to, false);
        }

        protected override void RuleToTask(BaseUserRule rule, Task task)
        {
            UserRule ur = (UserRule)rule;
            DoUrgerToTask(ur.UrgerExpression, task);
            base.RuleToTask(rule, task);
        }

        private void DoBeforeFlowIn(UserRule rule, Task task)
        {
            if (rule.ExecutorByLastTime)
            {//任务执行者使用最后执行任务的执行者
                Task bft = GetBeforeFlowInTask();
                if (bft == null)
                    return;
                TaskExecutorToTask(bft, task);
            }
        }

        /// <summary>
        /// The search recurses through the parents, but any found executors are always assigned to
        /// this.Task.
        /// </summary>
        private void DoProphet(Task task)
        {
            Task tp = task.GetProphetTask();
            if (tp == null)
                return;
            TaskControlItem tci = tp.TryGetInProphets(this.Task.UnitFCode);
            if (tci == null)
            {
                if (tp.Parent == null)
                    return;
                DoProphet(tp.Parent);
            }
            else
            {
                TaskControlItem item = new TaskControlItem();
                item.Executors.AddRange(tci.Executors);
                TaskRunTimeEngine.TaskControlItemToTask(item, this.Task, false);
            }
        }

        /// <summary>
        /// Uses the same source order as DoQueryingByRule, with "has executors" measured on the
        /// unit task.
        /// </summary>
        protected override void DoDoingByRule(Rule rule)
        {
            UserRule ur = (UserRule)rule;
            Task task = this.UnitInstance.Task;

            if (!task.HaveExecutor)//没有配置任务执行者时
                DoBeforeFlowIn(ur, task);
            if (!task.HaveExecutor)//没有配置任务执行者时
                DoProphet(task);
            RuleToTask(ur, task);
        }
        #endregion DoDoing

        protected virtual void DoQuerySimulation()
        {
            TaskControlItem item = this.NodeTaskControlItem;
            // Finishes with the first executor and throws if the item has none.
            this.UnitInstance.Task.Finish(item.Executors[0], null);
            this.UnitInstance.AutoComplete = true;
        }

        protected override void DoRefresh(BaseUserRule rule, Task task)
        {
            base.DoRefresh(rule, task);
            UserRule ur = (UserRule)rule;
            DoUrgerToTask2(ur.UrgerExpression, task);
        }

        /// <summary>
        /// 将任务应用到子任务中
        /// </summary>
        /// <param name="task"></param>
        protected override void ApplyToChildren(Task task)
        {
            // Also applies to sibling tasks under the same first predecessor that are new, belong
            // to the same unit, share type and kind, and have no URL.
            base.ApplyToChildren(task);
            if (task.Prevs.Count == 0)
                return;
            if (Context.TryGetT<MultiInstanceObject>(string.Format("{0}.MIObjct", NodeInstance.Node.FullCode)) != null)
                return;//多实例的每个实例有自己的规则
            Task prev = task.Prevs[0];

            for (int i = 0; i < prev.Nexts.Count; i++)
            {
                Task sibling = prev.Nexts[i];
                if (sibling == task)
                    continue;

                if (sibling.IsNew && task.UnitFCode.Equals(sibling.UnitFCode))
                {//同级并且没有处理过
                    if (task.Type.Equals(sibling.Type) && task.Kind.Equals(sibling.Kind)
                        && string.IsNullOrEmpty(sibling.URL))
                        DoApplyToChildren(task, sibling);
                }
            }
        }

        protected override void DoProphetQuery(BaseUserRule rule, TaskControlItem item)
        {
            // Any exception is swallowed, so a failing prophet query leaves the item partly filled
            // instead of stopping the preview.
            try
            {
                base.DoProphetQuery(rule, item);
                RuleToTaskControlItem(rule, item);
            }
            catch
            {
            }
        }

        protected override void DoNotMatchRule()
        {
            throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NOT_FOUND_USER_RULE, NodeInstance.Node.Name);
        }
    }
}
