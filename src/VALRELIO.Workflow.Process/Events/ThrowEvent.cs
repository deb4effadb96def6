/*
 * A unit whose start listener runs its ThrowSignalHandler first, ahead of any handlers already on
 * that listener.
 */
using VALRELIO.Workflow.Process.Handlers;

namespace VALRELIO.Workflow.Process.Events
{
    /// <summary>
    /// Raises ThrowSignalHandler.Signal when it starts.
    /// </summary>
    public class ThrowEvent : Unit
    {
        public ThrowEvent()
        {
            // Insert at index 0 puts this handler ahead of the listener's existing handlers.
            StartListener.Handlers.Insert(0, ThrowSignalHandler);
        }

        public ThrowSignalHandler ThrowSignalHandler { get; } = new ThrowSignalHandler();
    }
}
