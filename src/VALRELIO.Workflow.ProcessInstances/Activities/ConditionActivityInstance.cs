/*
 * Condition activity instance that may start only when the base checks pass and the activity's
 * condition script evaluates to true.
 */
using VALRELIO.Workflow.Process.Activities;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Activities
{
    /// <summary>
    /// 条件活动节点执行实例
    /// </summary>
    public class ConditionActivityInstance : UnitInstance
    {
        public override bool CanStart()
        {
            // The condition script runs only if base.CanStart() is true, because &&
            // short-circuits.
            return base.CanStart() && this.RunScriptByBool(this.ConditionActivity.Condition);
        }

        /// <summary>
        /// 获取条件
        /// </summary>
        public ConditionActivity ConditionActivity { get { return (ConditionActivity)this.Unit; } }

        public ConditionActivityInstance(): base() { }
    }
}
