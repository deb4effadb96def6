/*
 * Handles "advanceQuery" and "advance" for a start rule. Querying reads the rule from the context
 * key "startRule". When Predefined.Enabled2 is set, it adds a TaskControlItem to
 * TaskControl.Predefineds for each predefined ITaskRuleSupport unit that TaskControl does not
 * already reach by FullCode. Each item comes from creating a unit instance, placing its task under
 * the process task after that task's last child, and signalling it with "prophet". Doing then
 * passes TaskControl and the task to TaskRunTimeEngine.TaskControlItemToProphet.
 */
using System;
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.TaskEngines;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Process;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class StartRuleHandlerInstance2 : HandlerInstance
    {
        public StartRuleHandlerInstance2()
        {
            _actions.Add("advanceQuery");
            _actions.Add("advance");
        }
        

        private TaskControlItem DoPredefined2(Unit unit)
        {
            Task pTask = this.ProcessInstance.Task;
            UnitInstance ui = this.ProcessInstance.CreateUnitInstance(unit, null);
            Task task = ((ITaskSupport)ui).Task;

            task.Parent = pTask;
            task.Type = pTask.Type;
            // Assumes the process task already has a child, since the predecessor is read at index
            // Count - 1.
            Task pre = pTask.Children[pTask.Children.Count - 1];

            task.AddPrevTask(pre);
            return DoPredefined3(ui);
        }


        private TaskControlItem DoPredefined3(UnitInstance ui)
        {
            return (TaskControlItem)ui.Signal("prophet", null);
        }

        private void DoPredefined(StartRule rule)
        {
            for (int i = 0; i < rule.Predefined.Units.Count; i++)
            {
                Unit unit = rule.Predefined.Units[i];
                TaskControlItem next = TaskControl.TryGetNextByUnit(unit.FullCode);
                // A unit already reachable from TaskControl by its FullCode gets no second item.
                if (next != null)
                {
                    continue;
                }
                else if (unit is ITaskRuleSupport)
                {
                    TaskControlItem predefined = DoPredefined2(unit);
                    // A null result from the "prophet" signal is dropped rather than added.
                    if (predefined != null)
                    {
                        TaskControl.Predefineds.Add(predefined);
                    }
                }
            }
        }


        protected override void DoQuerying()
        {
            StartRule rule = base.Context.TryGetT<StartRule>("startRule", false);

            if (rule == null)
            {
                return;
            }

            // Unlike the advance rule handler, there is no check of UnitInstance.Active before
            // building the items.
            if (rule.Predefined.Enabled2)
            {
                DoPredefined(rule);
            }
        }

        protected override void DoDoing()
        {
            //预览中选定的预设，保存到流程任务
            if (this.TaskControl.Predefineds.Count == 0 || this.Task.Prophets.Count > 0)
                return;
            // No unit code comparison is made here, so the prophet is written for any task that
            // reaches this point.
            TaskRunTimeEngine.TaskControlItemToProphet(TaskControl, Task);
        }
    }
}
