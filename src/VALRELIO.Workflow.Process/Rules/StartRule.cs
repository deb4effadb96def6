/*
 * Holds a start rule's settings as plain properties with no logic; every member starts non-null,
 * and PIAttributes can be filled but not replaced, since it has no setter.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    public class StartRule : Rule
    {
        public MultiLangExpression Topics { get; set; } = new MultiLangExpression();

        public MultiLangExpression Content { get; set; } = new MultiLangExpression();

        public Expression Priority { get; set; } = new Expression();

        public Calendar Calendar { get; set; } = new Calendar();

        public Dictionary<string, TaskAttribute> PIAttributes { get; } = new Dictionary<string, TaskAttribute>();

        public string UrgerExpression { get; set; } = "";

        public Predefined Predefined { get; set; } = new Predefined();
    }
}
