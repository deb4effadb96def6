using System.Collections.Generic;
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Things;

namespace VALRELIO.Workflow.Process
{
    /// <summary>
    /// A node of a process definition: a unit, a flow or a container.
    /// </summary>
    public abstract class Node
    {
        private Node _container;

        public virtual string Name { get; set; }

        public virtual string Code { get; set; }

        /// <summary>
        /// "{process code}.{node code}"; the root process's is its own code.
        /// </summary>
        public virtual string FullCode
        {
            get
            {
                VALRELIO.Workflow.Process.Process process = Process;
                if (process == this || process == null)
                    return Code;
                return string.Format("{0}.{1}", process.Code, Code);
            }
        }

        /// <summary>
        /// The owning root process (the root process is its own).
        /// </summary>
        public virtual VALRELIO.Workflow.Process.Process Process
        {
            get
            {
                Node node = this;
                while (!(node is VALRELIO.Workflow.Process.Process) && node.Container != node)
                    node = node.Container;
                return node as VALRELIO.Workflow.Process.Process;
            }
        }

        /// <summary>
        /// The enclosing container; the root is its own container.
        /// </summary>
        public virtual Node Container
        {
            get { return _container ?? this; }
            set { _container = value; }
        }

        public List<Property> Properties { get; } = new List<Property>();

        public List<Listener> Listeners { get; } = new List<Listener>();

        public Entity Entity { get; set; } = new Entity();

        public Entity GetEntity()
        {
            return Entity;
        }

        /// <summary>
        /// Appends the catch events of this node for the signal; a plain node has none.
        /// </summary>
        public virtual void GetCatchers(string name, List<Node> result)
        {
        }

        /// <summary>
        /// Adds an internal listener for the action, running the handlers in order.
        /// </summary>
        protected Listener AddListener(string action, params IHandler[] handlers)
        {
            Listener listener = new Listener { Action = action, Internal = true };
            listener.Handlers.AddRange(handlers);
            Listeners.Add(listener);
            return listener;
        }
    }
}
