/*
 * Registers for "advance" and "advanceQuery". In the doing phase it calls CheckExecutor on the
 * context task only when that task is active, and querying does nothing.
 */
using VALRELIO.Workflow.ProcessInstances;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class UnitStartHandlerInstance2 : HandlerInstance
    {
        public UnitStartHandlerInstance2()
        {
            _actions.Add("advance");
            _actions.Add("advanceQuery");
        }

        protected override void DoDoing()
        {
            //给Task分配Executor
            if (Task.Active)
                Task.CheckExecutor();
        }

        protected override void DoQuerying()
        {
        }
    }
}
