/*
 * Executes the handler it holds, linked to a listener executor.
 */
namespace VALRELIO.Workflow.Common.Actions
{
    public interface IHandlerExecutor
    {
        IHandler Handler { get; set; }

        IListenerExecutor ListenerExecutor { get; set; }

        void Execute();
    }
}
