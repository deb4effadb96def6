/*
 * Base of every action. Each instance owns one WorkflowContext created in its constructor. Run is
 * the fixed sequence through which ActionExecutorImpl.Execute drives it: before-hook, body,
 * listener selection and execution, then after-hook. Subclasses supply the name, the body, and the
 * candidate listeners.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Common.Context;

namespace VALRELIO.Workflow.Common.Actions
{
    /// <summary>
    /// Base action: owns its context; run by ActionExecutorImpl.Execute.
    /// </summary>
    public abstract class ActionImpl : IAction
    {
        private readonly WorkflowContext _context;

        /// <summary>
        /// Set by subclasses and exposed through Return.
        /// </summary>
        protected object _return;

        protected ActionImpl()
        {
            _context = new WorkflowContext(this);
        }

        public IContext Context
        {
            get { return _context; }
        }

        internal WorkflowContext WorkflowContext
        {
            get { return _context; }
        }

        public string Name
        {
            get { return DoGetName(); }
        }

        public bool Accept
        {
            // Reads only this action's own context, with no parent fallback. It is true when
            // "accept" is absent, and also accepts strings such as "false".
            get { return Context.GetBool("accept", true, false); }
        }

        public object Return
        {
            get { return _return; }
        }

        protected abstract string DoGetName();

        protected virtual string DoGetLogName()
        {
            return Name;
        }

        protected virtual void DoBeforeExecute()
        {
        }

        protected abstract void DoExecute();

        protected virtual void DoGetListeners(List<IListener> listeners)
        {
        }

        protected virtual void DoAfterExecute()
        {
        }

        /// <summary>
        /// Before, body, the listeners of this action's name, after.
        /// </summary>
        internal void Run(ActionExecutorImpl executor)
        {
            DoBeforeExecute();
            // The body runs before the listeners, so listeners see what it produced.
            DoExecute();
            List<IListener> listeners = new List<IListener>();
            DoGetListeners(listeners);
            // Keeps only Listener instances whose Action equals this action's name, compared
            // ordinally and case-sensitively. Listeners of any other IListener type stay.
            listeners.RemoveAll(l => l is Listener && !string.Equals(((Listener)l).Action, Name, StringComparison.Ordinal));
            // No listener executor is created when nothing is left.
            if (listeners.Count > 0)
                executor.RunListeners(this, listeners);
            DoAfterExecute();
        }
    }
}
