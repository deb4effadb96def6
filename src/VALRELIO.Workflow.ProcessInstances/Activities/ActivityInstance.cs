/*
 * Activity execution instance that adds no behaviour to UnitInstance; call, embedded and tips
 * activity instances derive from it.
 */
using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Activities
{
    /// <summary>
    /// 活动执行实例
    /// </summary>
    public class ActivityInstance: UnitInstance
    {
        public ActivityInstance(): base() { }
    }
}
