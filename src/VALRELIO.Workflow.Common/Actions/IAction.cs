/*
 * A workflow action exposes its name and the key/value context it runs in.
 */
using VALRELIO.Workflow.Common.Context;

namespace VALRELIO.Workflow.Common.Actions
{
    public interface IAction
    {
        IContext Context { get; }

        string Name { get; }
    }
}
