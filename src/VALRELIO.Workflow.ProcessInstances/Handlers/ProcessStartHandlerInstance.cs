/*
 * Handler for the process start step. Querying only reads the startRule entry from the context,
 * which is the key StartRuleHandlerInstance writes into its parent context. Doing repeats that
 * read.
 */
using System.Web;
using System.Collections.Generic;
using VALRELIO.Runtime.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class ProcessStartHandlerInstance : HandlerInstance
    {
        #region Execute
        private void DoPredefined(List<Unit> units)
        {
        }
        #endregion

        private void DoQuerySimulating()
        {

        }

        protected override void DoQuerying()
        {
            StartRule startRule = this.Context.GetT<StartRule>("startRule", false);
        }

        protected override void DoDoing()
        {
            this.DoQuerying();
        }

    }
}
