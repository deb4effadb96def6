/*
 * Extends the user-task rule with integer mode settings, a FinishRage value and deadline settings
 * held in a Calendar.
 */
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    public abstract class BaseUserRule2 : BaseUserRule
    {
        public int ExecuteMode { get; set; }

        public int PreemptMode { get; set; }

        public int FinishRage { get; set; }

        public Calendar Calendar { get; set; } = new Calendar();
    }
}
