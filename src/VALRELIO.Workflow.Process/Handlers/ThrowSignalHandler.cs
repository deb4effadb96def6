/*
 * A handler holding the signal to raise; the signal's name is empty until set.
 */
using VALRELIO.Workflow.Common.Actions;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Handlers
{
    public class ThrowSignalHandler : IHandler
    {
        public Signal Signal { get; set; } = new Signal();
    }
}
