namespace VALRELIO.Workflow.Process.Common
{
    /// <summary>
    /// Deadline settings: Limit (a script yielding a date) or LimitDay/LimitHour from now; a warning before it.
    /// </summary>
    public class Calendar
    {
        public bool HaveLimit { get; set; }

        public Expression Limit { get; set; } = new Expression();

        public int LimitDay { get; set; }

        public int LimitHour { get; set; }

        /// <summary>
        /// Warning settings, counted like LimitDay and LimitHour but ahead of the deadline.
        /// </summary>
        public bool HaveWarning { get; set; }

        public int WarningDay { get; set; }

        public int WarningHour { get; set; }
    }
}
