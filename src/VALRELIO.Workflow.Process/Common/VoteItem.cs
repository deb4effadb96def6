/*
 * One choice in Approval.Items, with its value, multi-language label, selected flag and Proport
 * text.
 */
namespace VALRELIO.Workflow.Process.Common
{
    public class VoteItem
    {
        public string Value { get; set; }

        public MultiLangExpression Values { get; set; } = new MultiLangExpression();

        public bool Selected { get; set; }

        public string Proport { get; set; }
    }
}
