/*
 * Start event instance; behaves exactly like a catch event instance.
 */
namespace VALRELIO.Workflow.ProcessInstances.Events
{
    /// <summary>
    /// 开始事件执行实例
    /// </summary>
    public class StartEventInstance: CatchEventInstance
    {
        public StartEventInstance()
            : base()
        {
        }
    }
}
