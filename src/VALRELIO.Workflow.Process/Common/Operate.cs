/*
 * One operation button of a task, carrying the action it triggers, its display text, its result
 * value and its confirmation settings.
 */
namespace VALRELIO.Workflow.Process.Common
{
    /// <summary>
    /// An operation button of a task.
    /// </summary>
    public class Operate
    {
        public VALRELIO.Workflow.Process.Actions.Action Action { get; set; } = new VALRELIO.Workflow.Process.Actions.Action();

        public string Name { get; set; }

        public string Result { get; set; }

        public string Remark { get; set; }

        public bool Hotkey { get; set; }

        public string Confirm { get; set; }

        /// <summary>
        /// UI is an Expression, so it counts as set only when its text is non-empty.
        /// </summary>
        public Expression UI { get; set; } = new Expression();
    }
}
