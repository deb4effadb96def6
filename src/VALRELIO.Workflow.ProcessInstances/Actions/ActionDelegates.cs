/*
 * Declares a callback type that takes one node instance action and returns nothing.
 */
namespace VALRELIO.Workflow.ProcessInstances.Actions
{
    public delegate void ExecuteRecover(NodeInstanceAction action);
}
