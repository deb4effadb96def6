/*
 * Declares callback types over a node instance: a boolean match test and a plain action.
 */
namespace VALRELIO.Workflow.ProcessInstances
{
    public delegate bool MatchNodeInstanceDelegate(NodeInstance instance);

    public delegate void NodeInstanceDelegate(NodeInstance instance);
}
