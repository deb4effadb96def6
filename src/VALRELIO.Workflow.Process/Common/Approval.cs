/*
 * Approval settings of a task: its vote choices, whether a remark is required, and the remark
 * text.
 */
using System.Collections.Generic;

namespace VALRELIO.Workflow.Process.Common
{
    public class Approval
    {
        public List<VoteItem> Items { get; } = new List<VoteItem>();

        public bool MustRemark { get; set; }

        public MultiLangExpression Remark { get; set; } = new MultiLangExpression();
    }
}
