/*
 * Settings of a vote: topic and description texts, a choice count, a data-view flag, and a list of
 * items.
 */
using System.Collections.Generic;

namespace VALRELIO.Workflow.Process.Common
{
    public class Vote
    {
        public MultiLangExpression Topics { get; set; } = new MultiLangExpression();

        public MultiLangExpression Description { get; set; } = new MultiLangExpression();

        /// <summary>
        /// How many items a voter may choose.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public bool ViewData { get; set; }

        public List<VoteItem> Items { get; } = new List<VoteItem>();
    }
}
