/*
 * Moves task data between the node's Task and its TaskControlItem through the shared Context. A
 * task stored in Context under "<unit code>.task", such as one written by the back handler, takes
 * priority over the node's own task. Querying builds a control item and publishes it to the parent
 * context. Doing rebuilds the item when a multi-instance object exists or no item is set, copies
 * the item back into the task, republishes it, and turns on auto-completion when next targets
 * exist.
 */
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Common;
using Task = VALRELIO.Workflow.Tasks.Task;
using VALRELIO.Workflow.Process;



namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class BaseInitHandlerInstance : HandlerInstance
    {
        /// <summary>
        /// Looks up the multi-instance object stored under the node's full code followed by
        /// ".MIObjct".
        /// </summary>
        private MultiInstanceObject TryGetMIObject()
        {
            return Context.TryGetT<MultiInstanceObject>(
                string.Format("{0}.MIObjct", NodeInstance.Node.FullCode)
                );
        }

        private TaskControlItem DoGetMIGroupTaskControlItem(TaskControlItem item)
        {
            {
                TaskControlItem miGroupItem =
                Context.GetT<TaskControlItem>(
                string.Format("{0}.MIObjct.GTCI", NodeInstance.Node.FullCode));
                return miGroupItem;
            }
        }
        /// <summary>
        /// Clears the item's previous link before linking it to the group item.
        /// </summary>
        private void DoMIGroupTaskControlItem(TaskControlItem item)
        {
            {
                TaskControlItem miGroupItem = DoGetMIGroupTaskControlItem(item); 
                item.SetPrevItem(null);
                item.SetPrevItem(miGroupItem);
            }
        }


        /// <summary>
        /// Uses the Context task, when present, as the source instead of the node task. Unknown
        /// attributes are cleared whichever source was used.
        /// </summary>
        protected void DoTaskToTaskControlItem(Task task, TaskControlItem item)
        {
            Task baseTask = Context.TryGetT<Task>(task.UnitFCode + ".task");
            if (baseTask == null) task.CopyAttributeTo(item);
            else TaskRunTimeEngine.TaskToTaskControlItem(baseTask, item);

            item.ClearUnknownAttribute();

        }

        /// <summary>
        /// The three parallel flags default to false when Context does not hold them.
        /// </summary>
        protected TaskControlItem CreateTaskControlItem(Task task)
        {
            TaskControlItem item = CreateNodeTaskControlItem();
            DoTaskToTaskControlItem(task, item);
            item.JoinParallel = Context.GetBool("joinParallel", false);
            
            item.CancelParallel = Context.GetBool("cancelParallel", false);
            item.FillParallel = Context.GetBool("fillParallel", false);
            return item;
        }

        private void DoTaskToTask(Task task)
        {
            Task baseTask = Context.TryGetT<Task>(task.UnitFCode + ".task");
            if (baseTask == null) return;
            baseTask.CopyAttributeTo(task, true);
        }
        /// <summary>
        /// Attributes of the Context task are copied first, so the control item's values, applied
        /// afterwards, take precedence.
        /// </summary>
        private void DoTaskControlItemToTask(Task task,TaskControlItem item)
        {
            DoTaskToTask(task);
            TaskRunTimeEngine.TaskControlItemToTask(item, task,true);
        }
        
        /// <summary>
        /// Publishes the item's parallel flags to the parent context. TaskID is set only after the
        /// task has been updated.
        /// </summary>
        protected void TaskControlItemToTask(TaskControlItem item, Task task)
        {
            Context.Parent.Set("joinParallel", item.JoinParallel);
            Context.Parent.Set("cancelParallel",item.CancelParallel) ;
            Context.Parent.Set("fillParallel", item.FillParallel);
            DoTaskControlItemToTask(task, item);
            item.TaskID = task.ID;
        }

        protected void DoCopyTaskControlItemToStart()
        {
            Context.Parent.Set("taskControlItem", TaskControlItem);
            Context.Parent.Set(string.Format("{0}.tci", NodeInstance.Node.FullCode), NodeTaskControlItem);
        }

        protected override void DoQuerying()
        {
            CreateTaskControlItem(Task);
            DoCopyTaskControlItemToStart();
        }

        /// <summary>
        /// An AutoComplete already set to true is left alone. Otherwise it becomes true only when
        /// the item has at least one next target.
        /// </summary>
        protected override void DoDoing()
        {

            //规则生成的多实例，每个实例有自己的控制项（同预览）
            if (TryGetMIObject() != null || NodeTaskControlItem == null)
            {
                DoQuerying();
                Context.Parent.Set(string.Format("{0}.defaultToNodes", NodeInstance.ID), true);
            }
            TaskControlItemToTask(NodeTaskControlItem, Task);
            DoCopyTaskControlItemToStart();
            if (NodeInstance.AutoComplete)
            {
                return;
            }
            NodeInstance.AutoComplete = NodeTaskControlItem.Nexts.Count > 0;
        }

    }
}
