/*
 * A rule holding a list of JoinFlow entries; the list starts empty and, having no setter, is
 * filled in place.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.Process.Rules
{
    public class JoinRule : Rule
    {
        public List<JoinFlow> Flows { get; } = new List<JoinFlow>();
    }
}
