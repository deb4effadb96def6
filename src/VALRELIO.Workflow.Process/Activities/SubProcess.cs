using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Activities
{
    /// <summary>
    /// An embedded sub-process: its body is Range, whose container, name and code follow this unit
    /// (Range.Code = "{Code}.range", so the body's codes stay distinct from the unit's).
    /// </summary>
    public class SubProcess : Unit
    {
        public Expression Data { get; set; } = new Expression();

        public ProcessNodeContainer Range { get; } = new ProcessNodeContainer();

        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; Range.Name = value; }
        }

        public override string Code
        {
            get { return base.Code; }
            set { base.Code = value; Range.Code = value + ".range"; }
        }

        public override Node Container
        {
            get { return base.Container; }
            set { base.Container = value; Range.Container = value; }
        }
    }
}
