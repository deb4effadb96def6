/*
 * Raises a named signal from the current node in the doing phase and passes along the handler
 * context. A signal with an empty name is skipped, and querying does nothing.
 */
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
	public class ThrowSignalHandlerInstance : HandlerInstance
	{
        public Signal Signal
        {
            get { return this.ThrowSignalHandler.Signal; }
        }

        public ThrowSignalHandler ThrowSignalHandler
        {
            get { return (ThrowSignalHandler)this._handler; }
        }

        #region Execute

        protected override void DoQuerying()
		{
		}

		protected override void DoDoing()
		{
            if (string.IsNullOrEmpty(this.Signal.Name))
                return;

            this.NodeInstance.ReallySignal(this.Context, this.Signal.Name, null, true, true);
		} 
        #endregion
	}
}
