/*
 * User task instance that exposes its unit as an ApprovalTask; the cast throws if the unit is
 * another type.
 */
using VALRELIO.Workflow.Process.Tasks;


namespace VALRELIO.Workflow.ProcessInstances.Tasks
{
    public class ApprovalTaskInstance : UserTaskInstance
    {
        public VALRELIO.Workflow.Process.Tasks.ApprovalTask ApprovalTask
        {
            get
            {
                return (ApprovalTask)Unit;
            }
        }
    }
}
