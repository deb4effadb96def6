using System.Collections.Generic;

namespace VALRELIO.Workflow.Process.Common
{
    /// <summary>
    /// Script text plus follow-up assignments; Properties cannot be replaced, only filled in place.
    /// </summary>
    public class Script
    {
        public string ScriptString { get; set; }

        /// <summary>
        /// Assignment scripts run after the script when it yields a result.
        /// </summary>
        public List<Property> Properties { get; } = new List<Property>();
    }
}
