/*
 * Overrides both the querying and the doing step of HandlerInstance with empty bodies, so neither
 * step does anything here.
 */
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
