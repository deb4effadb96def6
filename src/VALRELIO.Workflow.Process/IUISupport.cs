/*
 * Lets a node expose its UI settings through a single method.
 */
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process
{
    public interface IUISupport
    {
        UI GetUI();
    }
}
