namespace VALRELIO.Workflow.Process.Rules
{
    public class UserRule : BaseUserRule2
    {
        /// <summary>
        /// Both expressions default to empty strings rather than null.
        /// </summary>
        public string UrgerExpression { get; set; } = "";

        public string ControllerExpression { get; set; } = "";

        /// <summary>
        /// Reuse the executors of the last time the unit ran.
        /// </summary>
        public bool ExecutorByLastTime { get; set; }
    }
}
