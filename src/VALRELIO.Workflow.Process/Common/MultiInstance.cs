namespace VALRELIO.Workflow.Process.Common
{
    /// <summary>
    /// Multi-instance settings: Value is a script yielding the list of instance objects or entities.
    /// </summary>
    public class MultiInstance
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Script text, not the list itself; it is run to get the list.
        /// </summary>
        public string Value { get; set; }

        public bool ByExecutor { get; set; }
    }
}
