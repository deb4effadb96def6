using System.Collections.Generic;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    public class BackRule : Rule
    {
        public bool ToAll { get; set; }

        public bool ToRoot { get; set; }

        public bool ToPrev { get; set; }

        public List<Unit> ToUnits { get; } = new List<Unit>();

        public bool ThenAdvanceToMe { get; set; }

        public bool ThenAdvanceToDefault { get; set; }

        public bool ThenAdvanceToUser { get; set; }

        public string Tips { get; set; }

        /// <summary>
        /// Precondition of the back, run as a script ("true" by default); ErrorMessages is thrown when it fails.
        /// </summary>
        public Expression BackCondition { get; set; } = new Expression("true");

        public MultiLangExpression ErrorMessages { get; set; } = new MultiLangExpression();

        public bool Force { get; set; }

        public bool CancelParallel { get; set; }

        public bool CacheControl { get; set; }
    }
}
