using System.Collections.Generic;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    /// <summary>
    /// A rule that makes a task for users: executors, title, content, form and buttons.
    /// </summary>
    public abstract class BaseUserRule : Rule
    {
        /// <summary>
        /// Script yielding the executors ("ID:Name" entries separated by , or ;).
        /// </summary>
        public string ExecutorExpression { get; set; } = "";

        /// <summary>
        /// Script yielding the candidate executors.
        /// </summary>
        public string ExecutorRangeExpression { get; set; } = "";

        /// <summary>
        /// Preselected executors: 0 = those of ExecutorExpression, -1 = all, n &gt; 0 = the first n.
        /// </summary>
        public int ExecutorCount { get; set; }

        public MultiLangExpression Topics { get; set; } = new MultiLangExpression();

        public MultiLangExpression Content { get; set; } = new MultiLangExpression();

        public Expression Priority { get; set; } = new Expression();

        public Expression Tips { get; set; } = new Expression();

        public UI UI { get; set; } = new UI();

        public List<Operate> Operates { get; } = new List<Operate>();

        public Dictionary<string, TaskAttribute> TaskAttributes { get; } = new Dictionary<string, TaskAttribute>();
    }
}
