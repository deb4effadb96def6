/*
 * A BaseUserRule2 subtype with three flags naming where to advance next: the previous, root or
 * default unit.
 */
namespace VALRELIO.Workflow.Process.Rules
{
    public class TransRule : BaseUserRule2
    {
        public bool ThenAdvanceToPrev { get; set; }

        public bool ThenAdvanceToRoot { get; set; }

        public bool ThenAdvanceToDefault { get; set; }
    }
}
