/*
 * Base for running one handler on behalf of a listener executor. Execute delegates to DoExecute,
 * and Context reads through to the context of the action being listened to.
 */
using VALRELIO.Workflow.Common.Context;

namespace VALRELIO.Workflow.Common.Actions
{
    public abstract class HandlerExecutor : IHandlerExecutor
    {
        protected IHandler _handler;

        public IHandler Handler
        {
            get { return _handler; }
            set { _handler = value; }
        }

        public IListenerExecutor ListenerExecutor { get; set; }

        /// <summary>
        /// The context of the action whose listener runs this handler.
        /// </summary>
        public IContext Context
        {
            // Valid only after ListenerExecutor is set; ListenerExecutor.DoExecute sets it before
            // calling Execute.
            get { return ListenerExecutor.Action.Context; }
        }

        public void Execute()
        {
            DoExecute();
        }

        protected abstract void DoExecute();
    }
}
