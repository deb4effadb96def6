/*
 * When a subprocess finishes and its parent task is still active, this handler executes that task
 * as Completed and completes the parent process's unit instance that owns the task. Top-level
 * processes are ignored, and doing repeats the querying logic.
 */
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
	public class ProcessCompleteHandlerInstance : HandlerInstance
	{
		protected override void DoQuerying()
		{
            //子流程要结束父流程，非子流程不处理
            if (this.ProcessInstance.Parent == null)
                return;

            Task parentTask = this.ProcessInstance.Task.Parent;
            if (parentTask.Active)
            {
                UnitInstance forkUnitInstance = this.ProcessInstance.Parent.GetUnitInstanceByTask(parentTask);
                TaskContextManager.TaskRunTimeEngine().Execute(forkUnitInstance.Task, TaskStatus.Completed);
                forkUnitInstance.Complete(null);
            }
		}

		protected override void DoDoing()
		{
            this.DoQuerying();
		}
	}
}
