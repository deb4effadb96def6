/*
 * Prepares the node task control item for a process's initial step. For a root task, the current
 * task control becomes the node item and is copied to the start. For a child task, the base logic
 * builds the item, which is then marked Empty with its previous item's NextKind set to parent. In
 * both cases the node item's NextKind ends as parent.
 */
using System;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Rules;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
	public class ProcessInitHandlerInstance : BaseInitHandlerInstance
	{
        protected override TaskControlItem DoCreateNodeTaskControlItem()
        {
            TaskControlItem item = base.DoCreateNodeTaskControlItem();

            // A unit code equal to the process code is treated as no unit, so both unit fields are
            // nulled.
            if (item.ProcessCode.Equals(item.UnitCode))
            {
                item.UnitName = null;
                item.UnitCode = null;
            }
            return item;
        }

        protected override void DoQuerying()
        {
            Task task = this.Task;

            if (task.Parent == null)
            {
                this.DoTaskToTaskControlItem(this.Task, this.TaskControl);
                this.NodeTaskControlItem = this.TaskControl;
                this.DoCopyTaskControlItemToStart();
            }
            else
            {
                base.DoQuerying();

                this.NodeTaskControlItem.PrevItem.NextKind = "parent";
                this.NodeTaskControlItem.Kind = TaskKind.Empty;
            }

            this.NodeTaskControlItem.NextKind = "parent";
        }
    }
}
