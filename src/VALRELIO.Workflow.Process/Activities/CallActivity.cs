using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Activities
{
    /// <summary>
    /// Starts the deployed process whose code CalledElement yields, with the data Data yields.
    /// </summary>
    public class CallActivity : Unit
    {
        public Expression CalledElement { get; set; } = new Expression();

        /// <summary>
        /// CallActivityInstance falls back to the task's Data1 when Data is disabled or yields
        /// empty.
        /// </summary>
        public Expression Data { get; set; } = new Expression();
    }
}
