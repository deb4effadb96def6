namespace VALRELIO.Workflow.Common.Context
{
    /// <summary>
    /// Root context of a thread: CurrentContext is the context of the innermost running action, or the root itself.
    /// </summary>
    public interface IManagedContext : IContext
    {
        /// <summary>
        /// Changes as actions start and end, so read it when needed rather than caching it.
        /// </summary>
        IContext CurrentContext { get; }
    }
}
