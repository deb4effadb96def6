using System.Collections.Generic;

namespace VALRELIO.Workflow.Process.Common
{
    /// <summary>
    /// Units whose executors are chosen in advance.
    /// </summary>
    public class Predefined
    {
        public bool Enabled2 { get; set; }

        /// <summary>
        /// The list reference is fixed; add or remove units in place.
        /// </summary>
        public List<Unit> Units { get; } = new List<Unit>();
    }
}
