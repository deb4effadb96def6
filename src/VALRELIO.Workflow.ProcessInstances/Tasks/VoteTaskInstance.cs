/*
 * User task instance that exposes its unit as a VoteTask; the cast throws for other unit types.
 */
using VALRELIO.Workflow.Process.Tasks;

namespace VALRELIO.Workflow.ProcessInstances.Tasks
{
    public class VoteTaskInstance : UserTaskInstance
    {
        public VALRELIO.Workflow.Process.Tasks.VoteTask VoteTask
        {
            get
            {
                return (VoteTask)Unit;
            }
        }
    }
}
