/*
 * A rule carrying a Vote setting, which starts as a new Vote rather than null.
 */
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    public class VoteRule : Rule
    {
        public Vote Vote { get; set; } = new Vote();
    }
}
