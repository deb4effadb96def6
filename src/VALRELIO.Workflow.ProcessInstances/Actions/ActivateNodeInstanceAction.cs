namespace VALRELIO.Workflow.ProcessInstances.Actions
{
    /// <summary>
    /// 激活NodeInstance
    /// </summary>
    public class ActivateNodeInstanceAction : NodeInstanceAction
    {
        /// <summary>
        /// 取名称
        /// </summary>
        /// <returns>名称</returns>
        protected override string DoGetName()
        {
            // Fixed name for this action; keep it distinct from the other node instance actions.
            return "activate";
        }
    }
}
