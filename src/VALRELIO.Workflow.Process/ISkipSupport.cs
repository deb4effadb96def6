namespace VALRELIO.Workflow.Process
{
    /// <summary>
    /// Implemented by units that a script can cause to be skipped.
    /// </summary>
    public interface ISkipSupport
    {
        /// <summary>
        /// A script: when it yields true the unit is skipped; empty means never.
        /// </summary>
        string GetSkip();
    }
}
