using VALRELIO.Workflow.Process.Common;
using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Tasks
{
    /// <summary>
    /// A unit that makes a task: init runs UnitInit, MultiInstance, Skip.
    /// </summary>
    public abstract class TaskUnit : Unit, IUISupport
    {
        protected TaskUnit()
        {
            InitListener.Handlers.Add(new MultiInstanceHandler());
            InitListener.Handlers.Add(new SkipHandler());
        }

        public UI UI { get; set; } = new UI();

        public UI GetUI()
        {
            return UI;
        }
    }
}
