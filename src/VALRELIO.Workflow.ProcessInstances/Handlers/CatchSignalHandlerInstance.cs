/*
 * A handler instance whose querying and doing steps are empty. It only exposes the underlying
 * handler cast to CatchSignalHandler, which throws on another handler type.
 */
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Common.Actions;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class CatchSignalHandlerInstance : HandlerInstance
    {
        protected override void DoQuerying()
        {
            
        }

        protected override void DoDoing()
        {
            
        }

        public CatchSignalHandler CatchSignalHandler
        {
            get
            {
                return (CatchSignalHandler)_handler;
            }
        }
    }
}
