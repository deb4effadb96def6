/*
 * Handles the "advance" and "advanceQuery" actions for an advance rule. Querying reads the rule
 * from the context key "advanceRule". It stops when the rule is missing, when the unit instance is
 * active, or when Predefined.Enabled2 is false. Otherwise it adds a TaskControlItem to
 * TaskControl.Predefineds for each predefined unit not yet reached. Each item comes from creating
 * a unit instance, chaining its task after the last child of the process task, and signalling it
 * with "prophet". Doing later passes those collected items to
 * TaskRunTimeEngine.TaskControlItemToProphet, so Predefineds is the state the two phases share.
 */
using System;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;


namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class AdvanceRuleHandlerInstance2 : HandlerInstance
    {
        public AdvanceRuleHandlerInstance2()
        {
            _actions.Add("advance");
            _actions.Add("advanceQuery");
        }


        private TaskControlItem DoPredefined2(Unit unit)
        {
            Task pTask = this.ProcessInstance.Task;

            UnitInstance ui = this.ProcessInstance.CreateUnitInstance(unit, null);
            Task task = ((ITaskSupport)ui).Task;

            task.Parent = pTask;
            task.Type = pTask.Type;
            // Assumes the process task already has at least one child, because the predecessor is
            // taken at index Count - 1.
            Task pre = pTask.Children[pTask.Children.Count - 1];
            task.AddPrevTask(pre);//Pre

            // The item returned by the unit instance's "prophet" signal is the result, and it may
            // be null.
            return DoPredefined3(ui);
        }

        private TaskControlItem DoPredefined3(UnitInstance ui)
        {
            return (TaskControlItem)ui.Signal("prophet", null);
        }

        private void DoPredefined(AdvanceRule rule)
        {
            for (int i = 0; i < rule.Predefined.Units.Count; i++)
            {
                Unit unit = rule.Predefined.Units[i];
                TaskControlItem next = TaskControl.TryGetNextByUnit(unit.FullCode);

                // Units that TaskControl already returns a next item for, looked up by FullCode,
                // are skipped, and units that are not ITaskRuleSupport are skipped as well.
                if (next != null)
                {
                    continue;
                }
                else if (unit is ITaskRuleSupport)
                {
                    TaskControlItem predefined = DoPredefined2(unit);
                    // A null result from the "prophet" signal adds nothing to Predefineds.
                    if (predefined != null)
                    {
                        TaskControl.Predefineds.Add(predefined);
                    }
                }
            }
        }





        protected override void DoQuerying()
        {
            AdvanceRule rule = base.Context.TryGetT<AdvanceRule>("advanceRule", false);

            if (rule == null)
            {
                return;
            }

            if (this.UnitInstance.Active)
            {
                return;
            }

            if (rule.Predefined.Enabled2)
            {
                DoPredefined(rule);
            }
        }

        protected override void DoDoing()
        {
            if (this.TaskControl.Predefineds.Count == 0)
            {
                return;
            }

            // A task that already has prophets keeps them, so nothing is written over them.
            if (this.Task.Prophets.Count > 0)
            {
                return;
            }
            

            // The prophet is written only when the task's UnitFCode equals the TaskControl's
            // UnitFCode.
            if (Task.UnitFCode.Equals(TaskControl.UnitFCode))
            {
                TaskRunTimeEngine.TaskControlItemToProphet(TaskControl, Task);
            }
        }
    }
}
