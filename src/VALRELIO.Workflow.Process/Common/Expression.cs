namespace VALRELIO.Workflow.Process.Common
{
    /// <summary>
    /// A script or expression text; empty means "not set".
    /// </summary>
    public class Expression
    {
        public Expression()
        {
        }

        public Expression(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public bool Enabled => !string.IsNullOrEmpty(Value);
    }
}
