/*
 * Exception raised by process instance code. It carries an error code and optional format
 * parameters and reports its own error code prefix.
 */
using System;
using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.ProcessInstances
{
    /// <summary>
    /// 流程实例异常
    /// </summary>
    public class VALRELIOProcessInstanceException : VALRELIOWorkflowException
    {
        private const string PREFIX = "PROCESSINSTANCE";

        /// <summary>
        /// Overloads without parameters pass null to the base rather than an empty array.
        /// </summary>
        public VALRELIOProcessInstanceException(string errorCode)
            : base(errorCode, null)
        {
        }

        public VALRELIOProcessInstanceException(string errorCode, params object[] parameters)
            : base(errorCode, parameters)
        {
        }

        public VALRELIOProcessInstanceException(Exception innerException, string errorCode)
            : base(innerException, errorCode, null)
        {
        }

        public VALRELIOProcessInstanceException(Exception innerException, string errorCode, params object[] parameters)
            : base(innerException, errorCode, parameters)
        {
        }

        /// <summary>
        /// 错误码前缀
        /// </summary>
        protected override string ErrorCodePrefix
        {
            // The prefix is a constant, the same for every instance of this exception.
            get { return PREFIX; }
        }
    }
}
