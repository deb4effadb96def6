/*
 * Implements sending a task back to earlier steps. Target tasks come from the BackRule: all
 * previous user tasks, the root task's next user tasks, previous user tasks, or previous tasks in
 * listed units. Each target is cloned into a new back task, which is stored in Context under
 * "<node full code>.task". The list of target nodes is stored under "toNodes". Both querying and
 * doing first pass DoForce, which may preempt the active task. Doing then either follows the rule
 * directly, when there is no node control item, or keeps only the targets the TaskControl's Nexts
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using VALRELIO.Workflow.Process.Rules;







using VALRELIO.Workflow.Common;


using Task = VALRELIO.Workflow.Tasks.Task;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class BackRuleHandlerInstance : RuleHandlerInstance
    {

        public BackRuleHandlerInstance()
            : base()
        {
            _actions.Add("back");
            _actions.Add("backQuery");
        }

        /// <summary>
        /// A back task's BackTo holds the ID of the task it was cloned from (see CreateBackTask).
        /// Resolving it makes a second send-back start from that original task rather than from the
        /// back task itself.
        /// </summary>
        private Task FromTask()
        {
            if (string.IsNullOrEmpty(UnitInstance.Task.BackTo)) return UnitInstance.Task;
            else
            {
                return UnitInstance.Task.GetPrevTaskByID2(UnitInstance.Task.BackTo);
            }
        }
        /// <summary>
        /// Appends to des only the tasks it does not already contain, as judged by List.Contains.
        /// The order of des is kept and new tasks go at the end.
        /// </summary>
        private void MergeTasks(List<Task> src, List<Task> des)
        {
            for (int i = 0; i < src.Count; i++)
            {
                if (des.Contains(src[i])) continue;
                des.Add(src[i]);
            }
        }
        /// <summary>
        /// ToAll wins outright: it skips the root and previous options, the removal of fromTask and
        /// ToUnits. Otherwise the root and previous results add up, fromTask is removed, and the
        /// unit search is merged in without duplicates. For example, ToPrev finds [A] and the units
        /// find [A, B], giving [A, B].
        /// </summary>
        private List<Task> GetToTasks(BackRule rule)
        {
            Task fromTask = FromTask();
            List<Task> tasks = new List<Task>();
            if (rule.ToAll) fromTask.GetPrevUserTasks(tasks, true, true);
            else
            {
                if (rule.ToRoot)
                {
                    Task root = fromTask.GetRootTask(true);
                    root.GetNextUserTasks(tasks);
                }
                if (rule.ToPrev) fromTask.GetPrevUserTasks(tasks, false, true);
                if (tasks.Contains(fromTask)) tasks.Remove(fromTask);
                if (rule.ToUnits.Count == 0) return tasks;
                List<string> codes = new List<string>();
                for (int i = 0; i < rule.ToUnits.Count; i++) codes.Add(rule.ToUnits[i].FullCode);
                if (tasks.Count == 0) fromTask.GetPrevTasksInUnits2(codes, tasks, false);
                else
                {
                    List<Task> findTasks = new List<Task>();
                    fromTask.GetPrevTasksInUnits2(codes, findTasks, false);
                    MergeTasks(findTasks, tasks);
                }
            }
            return tasks;
        }

        /// <summary>
        /// The new task is a clone with private attributes cleared, a name prefix, and BackTo
        /// pointing at the source. With executor false it is returned with no executor or children.
        /// Otherwise, if the source had no executor ID, its completed subtasks are cloned under the
        /// new task; if it had one, the source's terminator becomes the executor.
        /// </summary>
        private Task CreateBackTask(Task task,bool executor=true)
        {
            Task newTask = new Task(false);
            task.CloneForNew(newTask);
            newTask.ClearPrivateAttributes();
            newTask.Name = "退回：" + newTask.Name;
            newTask.BackTo = task.ID;
            if (!executor) return newTask;
            if (string.IsNullOrEmpty(task.ExecutorFullID))
            {
                for (int j = 0; j < task.Children.Count; j++)
                    if (task.Children[j].Kind == TaskKind.SubTask && task.Children[j].Status == TaskStatus.Completed)
                    {
                        Task cTask = new Task(false);
                        task.Children[j].CloneTo(cTask, true);
                        cTask.Parent = newTask;
                    }
            }
            else
            {
                newTask.SetExecutor(task.GetTerminator());
            }
            return newTask;
        }
        /// <summary>
        /// ThenAdvanceToMe and ThenAdvanceToUser both write AdvanceTo, so when both are set the
        /// current user's task ID wins. Each new task is published under its node's full code, and
        /// every target's node is collected into "toNodes".
        /// </summary>
        private void BackToTasks(BackRule rule, List<Task> tasks,bool executor=true)
        {
            List<Node> nodes = new List<Node>();
            for (int i = 0; i < tasks.Count; i++)
            {
                Task backTask = tasks[i];
                Node backNode = UnitInstance.Process.GetNodeByID<Node>(backTask.UnitCode, true);
                nodes.Add(backNode);
                Task newTask = CreateBackTask(backTask,executor);
                if (rule.ThenAdvanceToMe) newTask.AdvanceTo = UnitInstance.Task.ID;
                if (rule.ThenAdvanceToDefault) newTask.AdvanceToDefault = true;
                if (rule.ThenAdvanceToUser) newTask.AdvanceTo = Context.GetT<Task>("currentTask", true).ID;
                TaskTips tips = new TaskTips(true);
                tips.Mode = rule.Tips;
                newTask.AddTips(tips);
                Context.Set(backNode.FullCode + ".task", newTask);
            }
            Context.Set("toNodes", nodes);
        }

        private void BackToTasksByRule(BackRule rule)
        {
            List<Task> tasks = GetToTasks(rule); 
            BackToTasks(rule, tasks);
        }

        /// <summary>
        /// The BackCondition script must return true; otherwise the rule's error message is thrown.
        /// </summary>
        private void CheckRule(BackRule rule)
        {
            if (RunScript<bool>(rule.BackCondition.Value)) return;
            throw new VALRELIOProcessInstanceException(rule.ErrorMessages.GetValue(""));
        }

        /// <summary>
        /// Returns false only when the unit is active and the rule does not force. When it is
        /// active and forced, the unit's task is preempted with status Completed and processing
        /// continues.
        /// </summary>
        private bool DoForce(BackRule rule)
        {
            if (UnitInstance.Active)
            {
                if (rule.Force) UnitInstance.Task.Preempt2(Task.GetTerminator(), TaskStatus.Completed); 
                else return false;
            }
            return true;
        }

        /// <summary>
        /// Fixes the control item at exactly one selection. It copies the parallel-cancel and cache
        /// flags from the rule, then publishes the back tasks for preview.
        /// </summary>
        protected override void DoQueryingByRule(Rule rule)
        {
            BackRule backRule = (BackRule)rule;
            if (!DoForce(backRule)) return;
            CheckRule(backRule);
            TaskControlItem.CancelParallel = backRule.CancelParallel;
            TaskControlItem.MustSelectCount = 1;
            TaskControl.Save = backRule.CacheControl;
            BackToTasksByRule(backRule);

            
        }
        
        /// <summary>
        /// Walks the list backwards so removals do not skip entries. It keeps only tasks whose unit
        /// code appears in Nexts: with rule targets in units X, Y and Z and Nexts naming X and Z, Y
        /// is dropped. The new tasks are created without executors.
        /// </summary>
        private void DoDoingByTaskControl(TaskControl control, BackRule rule)
        {
            List<string> toTasks = new List<string>();
            for (int i = 0; i < control.Nexts.Count; i++) toTasks.Add(control.Nexts[i].UnitFCode);
            List<Task> tasks = GetToTasks(rule);
            for(int i=tasks.Count-1;i>=0;i--)
            {
                if (toTasks.Contains(tasks[i].UnitFCode)) continue;
                tasks.Remove(tasks[i]);
            }
            if (TaskControlItem.CancelParallel) Context.Set("cancelNexts", tasks);
            BackToTasks(rule, tasks,false);
        }
        

        /// <summary>
        /// Without a node control item, nothing was previewed, so the condition is checked and the
        /// rule applied directly. Otherwise the control item's selection limits the targets.
        /// </summary>
        protected override void DoDoingByRule(Rule rule)
        {
            BackRule backRule = (BackRule)rule;
            if (!DoForce(backRule)) return;
            if (NodeTaskControlItem == null)
            {//没有预览的退回，直接按规则
                CheckRule(backRule);
                BackToTasksByRule(backRule);
                return;
            }
            TaskControlItem.CancelParallel = backRule.CancelParallel;
            TaskControlItem.MustSelectCount = 1;
            TaskControl.Save = backRule.CacheControl;
            DoDoingByTaskControl(TaskControl, backRule);
        }

        protected override void DoNotMatchRule()
        {
            throw new VALRELIOProcessInstanceException(ProcessInstanceErrorCode.NOT_FOUND_BACK_RULE,new object[]{NodeInstance.Node.Name});
        }


        
    }
}
