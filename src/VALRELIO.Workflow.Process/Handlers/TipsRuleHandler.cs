namespace VALRELIO.Workflow.Process.Handlers
{
    /// <summary>
    /// Adds InUnit to the settings inherited from RuleHandler.
    /// </summary>
    public class TipsRuleHandler : RuleHandler
    {
        /// <summary>
        /// Apply the tips to the unit's own task instead of creating a new one.
        /// </summary>
        public bool InUnit { get; set; }
    }
}
