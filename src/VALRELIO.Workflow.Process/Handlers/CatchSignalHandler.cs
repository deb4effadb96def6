/*
 * An IHandler implementation that declares no members of its own.
 */
using VALRELIO.Workflow.Common.Actions;

namespace VALRELIO.Workflow.Process.Handlers
{
    public class CatchSignalHandler : IHandler
    {
    }
}
