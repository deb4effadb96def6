/*
 * Tips activity instance with no behaviour beyond ActivityInstance.
 */
namespace VALRELIO.Workflow.ProcessInstances.Activities
{
    /// <summary>
    /// 指导活动执行实例
    /// </summary>
    public class TipsActivityInstance : ActivityInstance
    {
        public TipsActivityInstance(): base() { }
    }
}
