/*
 * Catch event instance whose start only defers to EventUnitInstance; start event instances derive
 * from it.
 */
using VALRELIO.Workflow.ProcessInstances.Actions;

namespace VALRELIO.Workflow.ProcessInstances.Events
{
    /// <summary>
    /// 接收事件执行实例
    /// </summary>
    public class CatchEventInstance : EventUnitInstance
    {
        #region Start
        /// <summary>
        /// Adds no step of its own to the start sequence.
        /// </summary>
        protected override void DoStart(NodeInstanceAction action)
        {
            base.DoStart(action);
        }
        #endregion

        public CatchEventInstance(): base() { }
    }
}
