using System;

namespace VALRELIO.Workflow.Common.Context
{
    public static class WorkflowContextManager
    {
        [ThreadStatic]
        private static ManagedWorkflowContext _root;

        /// <summary>
        /// The root context of the current thread; never null.
        /// </summary>
        public static IManagedContext ManagedContext
        {
            get { return Root; }
        }

        internal static ManagedWorkflowContext Root
        {
            get { return _root ?? (_root = new ManagedWorkflowContext()); }
        }

        /// <summary>
        /// Replaces the current thread's root context by an empty one.
        /// </summary>
        public static void Reset()
        {
            _root = new ManagedWorkflowContext();
        }
    }
}
