/*
 * The per-thread root context, which also tracks the context of the action now running.
 */
namespace VALRELIO.Workflow.Common.Context
{
    public class ManagedWorkflowContext : WorkflowContext, IManagedContext
    {
        private IContext _current;

        public ManagedWorkflowContext()
            : base(null)
        {
        }

        public IContext CurrentContext
        {
            // Outside any action, the root itself is the current context.
            get { return _current ?? this; }
            internal set { _current = value; }
        }
    }
}
