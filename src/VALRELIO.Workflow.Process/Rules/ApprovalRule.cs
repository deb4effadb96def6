/*
 * A rule carrying approval settings, starting from an empty Approval.
 */
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    public class ApprovalRule : Rule
    {
        public Approval Approval { get; set; } = new Approval();
    }
}
