namespace VALRELIO.Workflow.Scripts
{
    /// <summary>
    /// The variables a script sees.
    /// </summary>
    public interface IScriptContext
    {
        bool ContainsParameter(string name);

        void SetParameter(string name, object value);
    }
}
