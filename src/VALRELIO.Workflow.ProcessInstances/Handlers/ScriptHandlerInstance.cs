/*
 * Runs a handler's script in the doing phase. The main script string is evaluated, and when it
 * yields a non-null result, each property with a non-empty value expression is evaluated in order.
 * Querying does nothing.
 */
using System;
using VALRELIO.Runtime.Biz.Service;
using VALRELIO.Workflow.Process.Handlers;
using VALRELIO.Workflow.Process.Common;

namespace VALRELIO.Workflow.ProcessInstances.Handlers
{
    public class ScriptHandlerInstance : HandlerInstance
    {
        public Script Script
        {
            get { return this.ScriptHandler.Script; }
        }

        public ScriptHandler ScriptHandler
        {
            get { return (ScriptHandler)this._handler; }
        }


        #region Execute

        protected override void DoQuerying()
		{

		}

        #region Others
        /// <summary>
        /// Each property expression is run on its own and its return value is discarded. Empty
        /// values are skipped.
        /// </summary>
        private void DoFillProperty(object result)
        {
            int i = 0;
            while (i < this.Script.Properties.Count)
            {
                Property p = this.Script.Properties[i];
                if (!string.IsNullOrEmpty(p.Value))
                {
                    this.RunScript<object>(p.Value);
                }
                i++;
            }
        }
        #endregion

        protected override void DoDoing()
        {
            object result = this.RunScript<object>(this.Script.ScriptString);
            // A null script result skips property evaluation entirely.
            if (result == null)
                return;

            this.DoFillProperty(result);
        } 
        #endregion
    }
}
