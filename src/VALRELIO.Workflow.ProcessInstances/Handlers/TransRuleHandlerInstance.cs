/*
 * Forwards the current task to new recipients. Querying builds a control item linked after the
 * node item, or after the task control, and decides where the forwarded task returns: the sending
 * task, the sender's own return target when that task is Advanced, or the default route. Doing
 * takes the first next item, clones the sender into a fresh task that follows it, completes the
 * sender as Advanced, converts the item into the new task and applies the rule. Without a matching
 * rule, both phases use a 转发 topic and return to the current task.
 */
using System;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class TransRuleHandlerInstance : BaseUserRule2HandlerInstance
    {
        public TransRuleHandlerInstance()
        {
            this._actions.Add("trans");
            this._actions.Add("transQuery");
        }

        #region Others
        protected override string DoGetDefaultTaskTopics()
        {
            // The default topic prefixes the current task's topics, so Review becomes 转发: Review.
            return string.Format("转发: {0}", this.Task.Topics);
        }

        private TaskControlItem CreateTaskControlItem(TransRule rule)
        {
            TaskControlItem item = this.DoCreateNodeTaskControlItem();
            // The new item is linked after the node item, or after the task control when no node
            // item exists. DoDoingByTaskControl later reads the first next item of that same
            // parent.
            item.SetPrevItem(this.NodeTaskControlItem ?? this.TaskControl);
            // With no rule, the item returns to the current task and no rule settings are copied.
            if (rule == null)
            {
                item.Topics = this.DoGetDefaultTaskTopics();
                item.AdvanceTo = this.Task.ID;
                return item;
            }
            this.RuleToTaskControlItem(rule, item);
            return item;
        }

        protected override void DoQueryingByRule(Rule rule)
        {
            TransRule ownerRule = (TransRule)rule;

            TaskControlItem item = this.CreateTaskControlItem(ownerRule);
            Task task = this.Context.GetT<Task>("currentTask", true);

            // ThenAdvanceToPrev takes priority over ThenAdvanceToRoot. With neither set, AdvanceTo
            // keeps whatever RuleToTaskControlItem assigned.
            if (ownerRule.ThenAdvanceToPrev)
            {
                item.AdvanceTo = task.ID;
            }
            else if (ownerRule.ThenAdvanceToRoot)
            {
                // The sender's own AdvanceTo is kept only when that previous task is found and has
                // status Advanced. If it is empty, not found, or has another status, the return
                // target is the current task's ID. For example, AdvanceTo T1 with T1 Advanced
                // gives T1, while T1 Completed gives the current task.
                if (string.IsNullOrEmpty(task.AdvanceTo))
                {
                    item.AdvanceTo = task.ID;
                }
                else
                {
                    Task advanceTo = task.TryGetPrevTaskByID(task.AdvanceTo);

                    if (advanceTo == null)
                    {
                        item.AdvanceTo = task.ID;
                    }else if (advanceTo.Status == TaskStatus.Advanced)
                    {
                        item.AdvanceTo = task.AdvanceTo;
                    }
                    else
                    {
                        item.AdvanceTo = task.ID;
                    }
                }
            }

            if (ownerRule.ThenAdvanceToDefault)
            {
                item.AdvanceToDefault = true;
            }

            // An empty tips mode is inherited from the current task.
            if (string.IsNullOrEmpty(item.TipsMode))
                item.TipsMode = task.TipsMode;
        }

        private void DoDoingByTaskControl(TransRule rule)
        {
            // Requires querying to have added at least one next item under the same parent.
            TaskControlItem item = (this.NodeTaskControlItem ?? this.TaskControl).NextItems[0];

            Task task = this.Context.GetT<Task>("task", false);

           

            Task thisTask = new Task(false);
            task.CloneForNew(thisTask);

            // Private attributes copied from the sender are cleared and the clone is reinitialised
            // before it is linked into the chain.
            thisTask.ClearPrivateAttributes();
            thisTask.Init();

            thisTask.Parent = task.Parent; //必须先设置，要不属性会没法继承
            thisTask.AddPrevTask(task);
            task.Complete2(TaskRunTimeEngine.Executor, TaskStatus.Advanced); // the sender hands his task on

            // Type and message kind follow the sender, while kind is forced to Work.
            item.Type = task.Type;
            item.Kind = TaskKind.Work;
            item.MessageKind = task.MessageKind;
            TaskRunTimeEngine.TaskControlItemToTask(item, thisTask, false);


            // With AdvanceToDefault, each other successor of the sender receives AddPrevTask(null)
            // and then AddPrevTask with the new task. For example, a sender with nexts [A, new]
            // re-links only A.
            if (thisTask.AdvanceToDefault)
            {
                int i;
                for (i = 0; i < task.Nexts.Count; i++)
                {
                    if (task.Nexts[i] == thisTask)
                        continue;

                    task.Nexts[i].AddPrevTask(null);
                    task.Nexts[i].AddPrevTask(thisTask);
                }
            }

            // Without a rule, the new task keeps only what the control item supplied.
            if (rule == null)
                return;

            this.RuleToTask(rule, thisTask);
        }

        protected override void RuleToTask(BaseUserRule rule, Task task)
        {
            base.RuleToTask(rule, task);
        }
        #endregion

        protected override void DoDoingByRule(Rule rule)
        {
            TransRule ownerRule = (TransRule)rule;

            this.DoDoingByTaskControl(ownerRule);
        }

        /// <summary>
        /// Querying without a matching rule still builds a default control item instead of
        /// stopping.
        /// </summary>
        protected override void DoQuerying()
        {
            Rule rule = this.DoGetMatchRule();

            if (rule == null)
            {
                this.CreateTaskControlItem(null);
                return;
            }

            this.DoQueryingByRule(rule);
        }

        #region Execute
        protected override void DoDoing()
        {
            Rule rule = this.DoGetMatchRule();

            if (rule == null)
            {
                this.DoDoingByTaskControl(null);
                return;
            }

            this.DoDoingByRule(rule);
        }
        #endregion
    }
}
