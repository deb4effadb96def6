/*
 * Task unit instance with no members of its own beyond TaskUnitInstance.
 */
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Workflow.ProcessInstances.Actions;
using VALRELIO.Workflow.Process.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Tasks
{
    public class ServiceTaskInstance : TaskUnitInstance
    {

    }
}
