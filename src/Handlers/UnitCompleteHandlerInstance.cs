using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Workflow.TaskEngines;


namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
	public class UnitComplete2HandlerInstance : HandlerInstance
	{
        #region Execute
        protected override void DoQuerying()
        {

        }

        protected override void DoDoing()
        {
        } 
        #endregion
     
    }
}
