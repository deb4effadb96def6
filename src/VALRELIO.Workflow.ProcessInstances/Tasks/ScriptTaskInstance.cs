/*
 * Task unit instance that adds nothing to TaskUnitInstance.
 */
using VALRELIO.Workflow.Process.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Tasks
{
    public class ScriptTaskInstance : TaskUnitInstance
    {

    }
}
