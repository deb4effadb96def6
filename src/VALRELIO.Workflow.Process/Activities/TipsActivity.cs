/*
 * A unit whose start listener runs its TipsHandler before any handler already on that listener.
 */
using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Activities
{
    public class TipsActivity : Unit
    {
        public TipsActivity()
        {
            StartListener.Handlers.Insert(0, TipsHandler);
        }

        public TipsHandler TipsHandler { get; } = new TipsHandler();
    }
}
