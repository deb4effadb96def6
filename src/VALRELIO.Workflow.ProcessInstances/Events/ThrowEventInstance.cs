/*
 * Throw event instance whose start and completion only defer to EventUnitInstance; end event
 * instances build on it.
 */
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Events
{
    /// <summary>
    /// 发出事件执行实例
    /// </summary>
    public class ThrowEventInstance : EventUnitInstance
    {
        #region Start

        /// <summary>
        /// Start and completion are overridden without extra steps, so all behaviour comes from
        /// UnitInstance.
        /// </summary>
        protected override void DoStart(NodeInstanceAction action)
        {
            base.DoStart(action);
        }
        #endregion

        #region Complete

        protected override void DoComplete(NodeInstanceAction action)
        {
            base.DoComplete(action);
        }
        #endregion

        public ThrowEventInstance(): base() { }
    }
}
