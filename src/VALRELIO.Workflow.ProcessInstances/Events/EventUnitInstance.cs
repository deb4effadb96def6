/*
 * Common base for event instances; adds nothing to UnitInstance itself.
 */
using VALRELIO.Workflow.ProcessInstances.Actions;

namespace VALRELIO.Workflow.ProcessInstances.Events
{
    /// <summary>
    /// 事件执行实例
    /// </summary>
    public class EventUnitInstance : UnitInstance
    {
        public EventUnitInstance(): base() { }
    }
}
