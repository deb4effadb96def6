using System;

using VALRELIO.Runtime.Common;

using VALRELIO.Workflow.Process;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Tasks;

using actions = VALRELIO.Workflow.Process.Actions.Action;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    /// <summary>
    /// 单元开始处理句柄
    /// </summary>    
    public class UnitStartHandlerInstance : HandlerInstance
    {
        /// <summary>
        /// Registers "advance" and "advanceQuery" in _actions, in addition to anything the base
        /// constructor adds.
        /// </summary>
        public UnitStartHandlerInstance()
        {
            _actions.Add("advance");
            _actions.Add("advanceQuery");
        }
        /// <summary>
        /// 单元开始处理
        /// </summary>
        protected override void DoDoing()
        {
            // Without a node item there is nothing to start.
            if (NodeTaskControlItem == null)
                return;
        }

        /// <summary>
        /// The query phase leaves the node item unchanged.
        /// </summary>
        protected override void DoQuerying()
        {
            
        }
    }

}
