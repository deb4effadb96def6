/*
 * A rule holding a list of ForkFlow entries; the list starts empty and, having no setter, is
 * filled in place.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    public class ForkRule : Rule
    {
        public List<ForkFlow> Flows { get; } = new List<ForkFlow>();
    }
}
