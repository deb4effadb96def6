namespace VALRELIO.Workflow.Process.Common
{
    public class JoinFlow
    {
        /// <summary>
        /// Unit whose branch feeds the join; Controller marks the branch that fires it.
        /// </summary>
        public Unit Unit { get; set; }

        /// <summary>
        /// When this branch is done the join fires.
        /// </summary>
        public bool Controller { get; set; }
    }
}
