/*
 * Node instance for a transition. Its ID is a GUID created on the first request and reused
 * afterwards. Transition is the node cast to a transition, or null while no node is set.
 */
using System;

namespace VALRELIO.Workflow.ProcessInstances
{
    public class TransitionInstance : NodeInstance
    {
        private string _id;
        protected override string DoGetID()
        {
            // Created once on demand, so repeated calls return the same ID.
            if (_id == null)
                _id = Guid.NewGuid().ToString();
            return _id;
        }

        public Process.Transition Transition
        {
            get
            {
                if (_node == null)
                    return null;

                return (Process.Transition)_node;
            }
        }
    }
}
