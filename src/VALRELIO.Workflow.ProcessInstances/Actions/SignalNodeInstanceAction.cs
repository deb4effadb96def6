/*
 * Carries a signal name and payload to its node instance with listeners enabled, and exposes any
 * result the signal handling leaves in the context.
 */
namespace VALRELIO.Workflow.ProcessInstances.Actions
{
    using VALRELIO.Workflow.Common.Actions;
    using VALRELIO.Workflow.Common.Context;
    using VALRELIO.Workflow.Process;

    /// <summary>
    /// 信号NodeInstanceAction
    /// </summary>
    public class SignalNodeInstanceAction : NodeInstanceAction
    {
        private string _signal;

        private object _data;

        /// <summary>
        /// 获取执行时名称
        /// </summary>
        /// <returns>名称</returns>
        protected override string DoGetName()
        {
            return "signal";
        }

        protected override void DoExecute()
        {
            // Unlike the lifecycle actions, this call runs listeners; the inherited post-step then
            // signals the name signal again without them. A return value that is already set keeps
            // priority over the context's return entry.
            this.NodeInstance.ReallySignal(Context, _signal, _data, false, true);
            // 信号一般都是查询时调用，因此有返回值
            // 非常规态设置返回值
            if (_return == null)
                _return = Context.TryGet("return", false);
        }

        /// <summary>
        /// 信号名
        /// </summary>
        public string Signal
        {
            get { return _signal; }
            set { _signal = value; }
        }

        /// <summary>
        /// 数据
        /// </summary>
        public object Data
        {
            get { return _data; }
            set { _data = value; }
        }
    }
}
