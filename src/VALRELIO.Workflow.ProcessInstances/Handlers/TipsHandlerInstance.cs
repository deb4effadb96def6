/*
 * A tips handler that reuses all rule processing from TipsRuleHandlerInstance and only adds typed
 * access to its handler as a TipsHandler.
 */
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Rules;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.TaskEngines;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class TipsHandlerInstance : TipsRuleHandlerInstance
    {
        public TipsHandler TipsHandler
        {
            get { return (TipsHandler)this._handler; }
        }
    }
}
