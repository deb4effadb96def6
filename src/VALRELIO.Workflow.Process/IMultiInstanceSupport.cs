/*
 * Lets a node expose its MultiInstance settings through one method.
 */
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process
{
    public interface IMultiInstanceSupport
    {
        MultiInstance GetMultiInstance();
    }
}
