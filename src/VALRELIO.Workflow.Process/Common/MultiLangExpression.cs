namespace VALRELIO.Workflow.Process.Common
{
    /// <summary>
    /// A text expression; one value serves every language.
    /// </summary>
    public class MultiLangExpression
    {
        public MultiLangExpression()
        {
        }

        public MultiLangExpression(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public string GetValue(string lang)
        {
            return Value;
        }
    }
}
